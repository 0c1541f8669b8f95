/*
 * Maps one contact person to a SQLite table, linked to an Auftraggeber through AuftraggeberID and
 * to controls through KontrolleAnsprechpartnerModel rows. The properties marked [Ignore] are not
 * stored and exist only for selection lists.
 */
using QSShared.Models;
using System.Collections.Generic;
using LanroRen.Models.Interfaces;
using SQLite;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    public class AnsprechpartnerModel : IAnsprechpartnerModel, IModelAuswahl
    {
        [PrimaryKey]
        public int ID { get; set; }

        [ForeignKey(typeof(AuftraggeberModel))]
        public int AuftraggeberID { get; set; }

        /// <summary>
        /// Not a column; SQLiteNetExtensions fills it from AuftraggeberID when the row is read with
        /// its relations.
        /// </summary>
        [ManyToOne]
        public AuftraggeberModel Auftraggeber { get; set; }
        public string Anrede { get; set; }
        public string Email { get; set; }
        public string Nachname { get; set; }
        public string Vorname { get; set; }

        [OneToMany]
        public List<KontrolleAnsprechpartnerModel> KontrolleAnsprechpartner { get; set; }
        public short AktivFlag { get; set; }

        [Ignore]
        public bool IstAusgewaehlt { get; set; }

        /// <summary>
        /// Gives Nachname, plus ", " and Vorname when Vorname is not null, so Nachname "A" with no
        /// Vorname gives "A". The setter discards any value.
        /// </summary>
        [Ignore]
        public string Bezeichnung { get { return Nachname + (Vorname == null ? "" : ", " + Vorname); } set { } }

        /// <summary>
        /// Always inserts the comma, so a null Vorname yields "A, ".
        /// </summary>
        public override string ToString() => $"{Nachname}, {Vorname}";
    }
}
