using System.Threading.Tasks;

namespace LanroRen.Utilites.ReverseGeocode.Interfaces
{
    /// <summary>
    /// Service Interface to provide logic to convert lat, lon coordinates in full text address
    /// </summary>
    public interface IReverseGeocode
    {
        /// <summary>
        /// Async method to connect to geocode services over URLs provided
        /// </summary>
        /// <param name="lat">the latitude value</param>
        /// <param name="lon">the longitude value</param>
        /// <returns>An address generated from the coordinates</returns>
        Task<Addresse> ReverseGeoCodeLatLonAsync(double lat, double lon);
    }
}
