/*
 * Holds one subject and body template for an Auftraggeber, chosen by AuftraggeberID and
 * TemplateType, with no storage attributes.
 */
using QSShared.Models;

namespace LanroRen.Models
{
    public class AuftraggeberEmailTemplateModel: IAuftraggeberEmailTemplateModel
    {
        public int ID { get; set; }

        public int AuftraggeberID { get; set; }

        public AuftraggeberEmailTemplateType TemplateType { get; set; }

        public string SubjectTemplate { get; set; }

        public string BodyTemplate { get; set; }
    }
}
