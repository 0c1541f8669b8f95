/*
 * Concrete carrier for a compatibility answer: two bool flags and an update version string, all
 * plain auto-properties.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public class CompatibilityResponseModel : ICompatibilityResponseModel
    {
        /// <summary>
        /// The constructor sets nothing, so both flags start false and Updateversion starts null.
        /// </summary>
        public CompatibilityResponseModel(){ }

        public bool Compatibility { get; set; }

        public bool Update { get; set; }

        public string Updateversion { get; set; }
    }
}
