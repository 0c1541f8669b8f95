/*
 * Stored backup of a Kontrolle for one Mitarbeiter: raw byte content with a backup ID, version and
 * timestamp. ID has no auto-increment, so callers supply it.
 */
using System;
using SQLite;

namespace LanroRen.Models
{
    using QSShared.Models;

    public class KontrolleSicherungModel : IKontrolleSicherungModel
    {
        [PrimaryKey]
        public int ID { get; set; }

        public int MitarbeiterID { get; set; }

        public string KontrolleSicherungID { get; set; }

        public double Version { get; set; }

        public DateTime SicherungZeitstempel { get; set; }

        public byte[] Content { get; set; }

        public int? KontrolleAuftraggeberID { get; set; }
    }
}
