/*
 * Role with a name, keyed by the auto-incremented RoleId rather than an ID property.
 */
namespace LanroRen.Models
{
    using QSShared.Models;

    using SQLite;

    public class RolesModel : IRolesModel
    {
        [PrimaryKey, AutoIncrement]
        public int RoleId { get; set; }

        public string RoleName { get; set; }
    }
}
