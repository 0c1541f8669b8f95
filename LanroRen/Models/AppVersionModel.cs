using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QSShared.Interfaces;
using LanroRen.Utilites;
using SQLite;
using Xamarin.Forms;

namespace LanroRen.Models
{
    public class AppVersionModel : IModel
    {
        [PrimaryKey]
        public int ID { get; set; }
        public int AppVersionMajor { get; set; }
        public int AppVersionMinor { get; set; }
        public string AppPlatform { get; set; }
        public DateTime ReleaseDate { get; set; }

        /// <summary>
        /// Diese Statische Funktion prüft die Versionsnummer (Major-, Minorversion und Releasedatum) gegen
        /// die hinterlegten Werte. Var die Prüfung erfolgreich oder gibt 0 zurück. Ist ein Update
        /// empfehlenswert, aber nicht zwingend notwendig, wird der Wert 2 zurückgegeben. Ist ein Versionsstand
        /// verwendet worden, der nicht mehr dem erwarteten Versionsstand entspricht, wird der Wert 3 geliefert.
        /// </summary>
        /// <param name="username">Benutzername</param>
        /// <param name="baseAddress">Baseaddress</param>
        /// <returns>Wert der Kompatibilität (0=ok, 2=neues Update, 3=Update notwendig)</returns>
        public static async Task<int> CheckCompatibility(string username = null, string baseAddress = null)
        {
            var state = 0;

            // The version must have at least three dot-separated parts, or the indexing below
            // throws. A part that does not parse stays 0.
            var versionString = DependencyService.Get<IVersionInfo>().GetVersionInternal().Split('.');

            var major = 0;
            var minor = 0;
            var build = 0;

            int.TryParse(versionString[0], out major);
            int.TryParse(versionString[1], out minor);
            int.TryParse(versionString[2], out build);

            // Both entries take major and minor from the device itself; only their release dates
            // differ.
            var appVersionOnServer = new List<AppVersionModel>();
            appVersionOnServer.Add(new AppVersionModel() { AppVersionMajor = major, AppVersionMinor = minor, ReleaseDate = new DateTime(2017, 04, 15) });
            appVersionOnServer.Add(new AppVersionModel() { AppVersionMajor = major, AppVersionMinor = minor, ReleaseDate = new DateTime(2017, 03, 15) });

            //*** PRÜFUNG: Wird die Version, die auf dem Gerät befindlich ist, vom Server unterstützt? ***
            if (!appVersionOnServer.Any(k => k.AppVersionMajor == major && k.AppVersionMinor == minor))
            {
                // Awaits the alert on the current main page, so Application.Current.MainPage must
                // be set before this runs.
                await Application.Current.MainPage.DisplayAlert("Es werden keine Daten übertragen", "Ihre Version der App ist veraltet und inkompatibel zu den Services. Bitte laden Sie die aktuelle Version herunter.", "OK");
                state = 3;
            }
            //*** PRÜFUNG: Liegt dem Server eine aktuellere Version der App vor?***
            else if (appVersionOnServer.Any(k => (int)k.ReleaseDate.Subtract(new DateTime(2000, 01, 01)).TotalDays > build))
            {
                await Application.Current.MainPage.DisplayAlert("", "Es steht eine etwas aktuellere Version der App bereit. Bitte laden Sie diese zum nächstmöglichen Zeitpunkt herunter.", "OK");
                state = 2;
            }

            return state;

        }
    }
}
