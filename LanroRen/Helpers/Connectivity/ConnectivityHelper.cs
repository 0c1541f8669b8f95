/*
 * Returns an estimated maximum bandwidth. Wi-Fi or desktop links get a fixed figure, and any other
 * link defers to a platform implementation.
 */
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

using System.Linq;
using Xamarin.Forms;

namespace LanroRen.Helpers.Connectivity
{
    public class ConnectivityHelper : IConnectivityHelper
    {
        public ulong GetEstimatedMaxBandWidth()
        {
            try
            {
                // One Wi-Fi or Desktop entry among the active connection types is enough.
                // Otherwise the value comes from the IConnectivityHelper that the dependency
                // service resolves.
                if (CrossConnectivity.Current.ConnectionTypes.Any(c => c == ConnectionType.WiFi || c == ConnectionType.Desktop))
                    return 5000000;
                else
                    return DependencyService.Get<IConnectivityHelper>().GetEstimatedMaxBandWidth();
            }
            catch
            {
                // Any exception, from the plugin or the resolved service, falls back to the same
                // fixed figure.
                return 5000000;
            }
        }
    }
}
