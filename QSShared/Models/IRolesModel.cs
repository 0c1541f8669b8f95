/*
 * Names a role by RoleId and RoleName; it does not inherit IModel.
 */
namespace QSShared.Models
{
    public interface IRolesModel
    {
        int RoleId { get; set; }
        string RoleName { get; set; }
    }
}
