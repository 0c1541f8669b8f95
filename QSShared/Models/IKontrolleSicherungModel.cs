/*
 * Holds a saved Kontrolle as raw bytes, with a MitarbeiterID, a timestamp, a double Version, an
 * optional KontrolleAuftraggeberID and a string KontrolleSicherungID beside the int ID.
 */
using System;

namespace QSShared.Models
{
    public interface IKontrolleSicherungModel
    {
        int ID { get; set; }
        int MitarbeiterID { get; set; }
        string KontrolleSicherungID { get; set; }
        DateTime SicherungZeitstempel { get; set; }
        byte[] Content { get; set; }
        double Version { get; set; }
        int? KontrolleAuftraggeberID { get; set; }
    }
}
