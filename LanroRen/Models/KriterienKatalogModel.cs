/*
 * Catalog entry assigning a BewertungsKriterium to an Auftraggeber and BaustellenArt pair, with
 * optional points, an optional escalation level and an interpretation text. Both IDs of that pair
 * are indexed for lookup. ID has no AutoIncrement, so it comes from the caller.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    using QSShared.Interfaces;
    using QSShared.Models;

    public class KriterienKatalogModel : IKriterienKatalogModel
    {
        [PrimaryKey]
        public int ID { get; set; }

        public decimal? Punkte { get; set; }

        [ManyToOne]
        public AuftraggeberModel Auftraggeber { get; set; }

        [ForeignKey(typeof(AuftraggeberModel))]
        [Indexed]
        public int AuftraggeberID { get; set; }

        [ManyToOne]
        public BaustellenArtModel BaustellenArt { get; set; }
        
        [ForeignKey(typeof(BaustellenArtModel))]
        [Indexed]
        public int BaustellenArtID { get; set; }

        [ManyToOne]
        public BewertungsKriteriumModel BewertungsKriterium { get; set; }

        [ForeignKey(typeof(BewertungsKriteriumModel))]
        public int BewertungsKriteriumID { get; set; }

        [ManyToOne]
        public EskalationsStufeModel EskalationsStufe { get; set; }

        /// <summary>
        /// Nullable, so an entry need not name an EskalationsStufe.
        /// </summary>
        [ForeignKey(typeof(EskalationsStufeModel))]
        public int? EskalationsStufeID { get; set; }

        public string AuslegungsBeschreibung { get; set; }
    }
}
