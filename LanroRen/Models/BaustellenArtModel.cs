/*
 * Maps a construction-site type with a name and a short name to SQLite for selection lists.
 */
using QSShared.Models;
using LanroRen.Models.Interfaces;
using LanroRen.Models.Base;
using SQLite;

namespace LanroRen.Models
{
    public class BaustellenArtModel : BaseModel, IBaustellenArtModel, IModelAuswahl
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string Bezeichnung { get; set; }
        public string KurzName { get; set; }

    }
}
