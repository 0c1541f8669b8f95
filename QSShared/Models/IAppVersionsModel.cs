/*
 * Pairs a platform string with its current version string; it does not inherit IModel, so it has
 * no ID.
 */
namespace QSShared.Models
{
    public interface IAppVersionsModel
    {
        string Platform { get; set; }
        string CurrentVersion { get; set; }
    }
}
