/*
 * Pairs a UserId with a RoleId; it has no ID of its own and does not inherit IModel.
 */
namespace QSShared.Models
{
    public interface IUsersInRolesModel
    {
        int UserId { get; set; }
        int RoleId { get; set; }
    }
}
