/*
 * Maps an assignment of a Firma to a BaustellenArt for one Auftraggeber, with a contact person's
 * name, email, phone and flags. Each foreign key is paired with a OneToOne navigation property
 * that the relation reader fills.
 */
using QSShared.Models;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    public class FirmaBaustellenArtModel : IFirmaBaustellenArtModel
    {
        /// <summary>
        /// IDs are generated locally on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(AuftraggeberModel))]
        public int AuftraggeberID { get; set; }

        /// <summary>
        /// Filled from AuftraggeberID; it stays null unless the row is read with its relations.
        /// </summary>
        [OneToOne]
        public AuftraggeberModel Auftraggeber { get; set; }

        [ForeignKey(typeof(BaustellenArtModel))]
        public int BaustellenArtID { get; set; }

        [OneToOne]
        public BaustellenArtModel BaustellenArt { get; set; }

        [ForeignKey(typeof(FirmaModel))]
        public int FirmaID { get; set; }

        [OneToOne]
        public FirmaModel Firma { get; set; }

        public string Anrede { get; set; }
        public string Email { get; set; }
        public string Nachname { get; set; }
        public string Vorname { get; set; }
        /// <summary>
        /// StatistikFlag and AktivFlag are nullable, so they can hold no value.
        /// </summary>
        public short? StatistikFlag { get; set; }
        public bool GenderFlag { get; set; }
        public string Telefon { get; set; }
        public short? AktivFlag { get; set; }
    }
}
