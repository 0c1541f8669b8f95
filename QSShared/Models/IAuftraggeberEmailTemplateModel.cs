/*
 * Declares subject and body templates for one AuftraggeberID, with one template per case of a
 * four-member enum.
 */
namespace QSShared.Models {
    /// <summary>
    /// Members start at 1, so default(AuftraggeberEmailTemplateType), which is 0, matches no named
    /// case.
    /// </summary>
    public enum AuftraggeberEmailTemplateType {
        NotificationWithDeficiencies    = 1,
        NotificationWithoutDeficiencies = 2,
        CorrectionWithDeficiencies      = 3,
        CorrectionWithoutDeficiencies   = 4
    }

    public interface IAuftraggeberEmailTemplateModel {
        int ID { get; set; }

        int AuftraggeberID { get; set; }

        AuftraggeberEmailTemplateType TemplateType { get; set; }

        string SubjectTemplate { get; set; }

        string BodyTemplate { get; set; }
    }
}
