/*
 * Links a RoleID to a RightID under the row's own ID.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IRolesRightsModel : IModel
    {
        int ID { get; set; }
        int RoleID { get; set; }
        int RightID { get; set; }
    }
}
