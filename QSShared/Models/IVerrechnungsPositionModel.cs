/*
 * Adds only a nullable AuftraggeberID to the ID from IModel.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IVerrechnungsPositionModel : IModel
    {
        int? AuftraggeberID { get; set; }
    }
}
