/*
 * Named right with a description, stored in SQLite under an auto-incremented ID.
 */
namespace LanroRen.Models
{
    using QSShared.Models;

    using SQLite;

    using QSShared.Interfaces;

    public class RightsModel : IRightsModel
    {
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
