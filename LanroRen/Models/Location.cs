/*
 * Named, described geographic point belonging to an Auftraggeber. Latitude, longitude and
 * AuftraggeberID are indexed for lookups. ID has no auto-increment, so it comes from the caller.
 */
namespace LanroRen.Models
{
    using QSShared.Models;

    using SQLite;

    using SQLiteNetExtensions.Attributes;

    using QSShared.Interfaces;

    public class Location : ILocation
    {
        [Indexed]
        public double Latitude { get; set; }

        [Indexed]
        public double Longitude { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        [Indexed, ForeignKey(typeof(AuftraggeberModel))]
        public int AuftraggeberID { get; set; }

        [ManyToOne]
        public AuftraggeberModel Auftraggeber { get; set; }

        [PrimaryKey]
        public int ID { get; set; }
    }
}
