/*
 * Declares a named point as double Latitude and Longitude with a Description under an
 * AuftraggeberID; its ID comes from IModel.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface ILocation : IModel
    {
        double Latitude { get; set; }
        double Longitude { get; set; }
        string Description { get; set; }
        string Name { get; set; }
        int AuftraggeberID { get; set; }
    }
}
