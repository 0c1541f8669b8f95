namespace LanroRen.Helpers.Connectivity
{
    /// <summary>
    /// Interface to be implemented by platform specific connectivity / networkType implementation
    /// In UWP true network type can no be read otherwise you will get several network exceptions.
    /// This implementation tries to guess a valid networkType to start upload with
    /// </summary>
    public interface IConnectivityHelper
    {
        /// <summary>
        /// Returns bytes estimate; the shared helper gives 5000000 for WiFi, desktop or on failure.
        /// </summary>
        ulong GetEstimatedMaxBandWidth();
    }
}
