using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace LanroRen.Tests
{
    /// <summary>
    /// Starts the QS web service stand-in in-process on a free loopback port with a temporary data folder.
    /// </summary>
    public sealed class QSServiceFixture : IDisposable
    {
        /// <summary>
        /// Telefon logs in with these values, and the tests look up the store's user by Username.
        /// </summary>
        public const string Username = "pruefer@lanroren.example";
        public const string Password = "QS-Pruefer1";

        public QSService.Server Server { get; }

        public string DataFolder { get; }

        /// <summary>The URL to type on the login page, e.g. http://127.0.0.1:41234/.</summary>
        public string Url => Server.Url;

        public QSServiceFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "qsservice-test-" + Guid.NewGuid().ToString("N"));
            Server = QSService.Server.Start("http://127.0.0.1:" + FreierPort() + "/", DataFolder);
        }

        private static int FreierPort()
        {
            // Port 0 yields a free port. The listener is stopped so that the service can bind that
            // port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Dispose();
            try
            {
                // Deleting is best effort. Any IOException, including one for a folder that is
                // already gone, is ignored.
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
