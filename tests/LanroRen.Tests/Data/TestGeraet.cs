using System;
using System.IO;
using Xamarin.Forms;

namespace LanroRen.Tests.Data
{
    /// <summary>
    /// A device data folder for the data tests: HOME points to a temporary folder (Personal = $HOME/Documents),
    /// and the app's platform file helper is registered, as on the phone.
    /// </summary>
    internal static class TestGeraet
    {
        private static readonly object sperre = new object();
        private static bool bereit;

        public static void Vorbereiten()
        {
            lock (sperre)
            {
                // Runs once per process, since HOME and the DependencyService registration are
                // process-wide.
                if (bereit)
                    return;

                // A new GUID per process, so each test run starts with an empty data folder.
                var ordner = Path.Combine(Path.GetTempPath(), "lanroren-data-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(ordner, "Documents"));
                Environment.SetEnvironmentVariable("HOME", ordner);
                DependencyService.Register<LanroRen.Droid.DateiHelfer>();
                bereit = true;
            }
        }
    }
}
