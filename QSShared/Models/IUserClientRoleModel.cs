/*
 * Links a UserID, ClientID and RoleID in one row under its own ID.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IUserClientRoleModel : IModel
    {
        int ID { get; set; }
        int UserID { get; set; }
        int ClientID { get; set; }
        int RoleID { get; set; }
    }
}
