/*
 * Links a KontrolleID to an AnsprechpartnerID, with the row's ID coming from IModel.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IKontrolleAnsprechpartnerModel : IModel
    {
        int KontrolleID { get; set; } 
        int AnsprechpartnerID { get; set; }
    }
}
