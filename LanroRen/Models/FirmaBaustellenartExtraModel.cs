/*
 * Stores an extra active flag for a FirmaBaustellenArt row, keyed by FirmaBaustellenartID, with a
 * locally generated ID.
 */
using Newtonsoft.Json;
using QSShared.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    public class FirmaBaustellenartExtraModel : IModel
    {
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }

        [ForeignKey(typeof(FirmaBaustellenArtModel))]
        public int FirmaBaustellenartID { get; set; }

        public short AktivFlag { get; set; }
    }
}
