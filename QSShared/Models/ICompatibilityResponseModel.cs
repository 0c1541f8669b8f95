/*
 * Contract for a compatibility answer: Compatibility and Update flags plus an Updateversion
 * string.
 */
namespace QSShared.Models
{
    public interface ICompatibilityResponseModel
    {
        bool Compatibility { get; set; }

        bool Update { get; set; }

        string Updateversion { get; set; }
    }
}
