/*
 * Join row that links one Kontrolle to one Ansprechpartner, giving a many-to-many relation between
 * them.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using QSShared.Models;

namespace LanroRen.Models
{
    public class KontrolleAnsprechpartnerModel : IKontrolleAnsprechpartnerModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(KontrolleModel))]
        public int KontrolleID { get; set; }

        [ForeignKey(typeof(AnsprechpartnerModel))]
        public int AnsprechpartnerID { get; set; }
    }
}
