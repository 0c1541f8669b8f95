/*
 * Links a FirmaID to an AuftraggeberID, with an optional int KredNummer on each link.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IFirmaAuftraggeber : IModel
    {
        int ID { get; set; }
        int FirmaID { get; set; }
        int AuftraggeberID { get; set; }
        int? KredNummer { get; set; }
    }
}
