// Stand-in for Plugin.Connectivity: connection state from this machine's network interfaces, reachability by DNS and TCP connect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Wimax,
        Other,
        Bluetooth
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
        public IEnumerable<ConnectionType> ConnectionTypes { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public delegate void ConnectivityTypeChangedEventHandler(object sender, ConnectivityTypeChangedEventArgs e);

    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        IEnumerable<ulong> Bandwidths { get; }
        Task<bool> IsReachable(string host, int msTimeout = 5000);
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
        event ConnectivityChangedEventHandler ConnectivityChanged;
        event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        private static readonly Lazy<IConnectivity> implementation = new Lazy<IConnectivity>(() => new ConnectivityImplementation());

        public static IConnectivity Current => implementation.Value;
    }

    /// <summary>
    /// Interfaces that are up count as connections; loopback counts too (the server may run on this machine).
    /// Wireless interfaces are WiFi, the others Desktop. Bandwidths are the interfaces' reported speeds (bit/s) where known.
    /// </summary>
    public class ConnectivityImplementation : IConnectivity
    {
        private bool? letzterZustand;
        private ConnectivityChangedEventHandler connectivityChanged;
        private ConnectivityTypeChangedEventHandler connectivityTypeChanged;

        private static IEnumerable<NetworkInterface> Aktive()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n =>
                n.OperationalStatus == OperationalStatus.Up
                || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus != OperationalStatus.Down));
        }

        public bool IsConnected => Aktive().Any();

        /// <summary>
        /// Only WiFi and Desktop ever appear here, split between wireless and all other active
        /// interfaces, whereas the plugin on phones also reports Cellular and the other listed
        /// kinds from the platform's own network information.
        /// </summary>
        public IEnumerable<ConnectionType> ConnectionTypes => Aktive()
            .Select(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionType.WiFi : ConnectionType.Desktop)
            .Distinct()
            .ToList();

        public IEnumerable<ulong> Bandwidths => Aktive()
            .Select(n => { try { return n.Speed; } catch (PlatformNotSupportedException) { return -1L; } })
            .Where(s => s > 0 && s != uint.MaxValue * 1000000L) // -1 ("unknown") read as unsigned Mbit/s
            .Select(s => (ulong)s)
            .ToList();

        /// <summary>A host name is reachable when it resolves; a URL when a TCP connection to its host and port opens.</summary>
        public async Task<bool> IsReachable(string host, int msTimeout = 5000)
        {
            if (string.IsNullOrEmpty(host))
                throw new ArgumentNullException(nameof(host));
            if (!IsConnected)
                return false;

            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
                return await IsRemoteReachable(uri.Host, uri.Port, msTimeout);

            try
            {
                var aufloesen = Dns.GetHostAddressesAsync(host);
                return await Task.WhenAny(aufloesen, Task.Delay(msTimeout)) == aufloesen && aufloesen.Result.Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// On a phone the plugin checks reachability through the platform's network APIs, while
        /// this stub always opens a plain TCP connection to the host and port and waits at most
        /// msTimeout for it.
        /// </summary>
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (string.IsNullOrEmpty(host))
                throw new ArgumentNullException(nameof(host));
            if (!IsConnected)
                return false;

            host = host.Replace("http://", "").Replace("https://", "").TrimEnd('/');
            using (var client = new TcpClient())
            {
                try
                {
                    var verbinden = client.ConnectAsync(host, port);
                    return await Task.WhenAny(verbinden, Task.Delay(msTimeout)) == verbinden && client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public event ConnectivityChangedEventHandler ConnectivityChanged
        {
            add
            {
                Beobachten();
                connectivityChanged += value;
            }
            remove
            {
                connectivityChanged -= value;
            }
        }

        public event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged
        {
            add
            {
                Beobachten();
                connectivityTypeChanged += value;
            }
            remove
            {
                connectivityTypeChanged -= value;
            }
        }

        /// <summary>Listens to the machine's address changes once somebody subscribes.</summary>
        private void Beobachten()
        {
            if (letzterZustand == null)
            {
                letzterZustand = IsConnected;
                NetworkChange.NetworkAddressChanged += NetzwerkGeaendert;
            }
        }

        private void NetzwerkGeaendert(object sender, EventArgs e)
        {
            var verbunden = IsConnected;
            connectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs { IsConnected = verbunden, ConnectionTypes = ConnectionTypes });
            if (verbunden != letzterZustand)
            {
                letzterZustand = verbunden;
                connectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = verbunden });
            }
        }
    }
}
