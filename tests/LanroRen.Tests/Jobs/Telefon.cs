using System;
using System.IO;
using System.Reflection;
using AndroidHost;
using LanroRen.Utilites.Translation;
using SQLite;
using Xamarin.Forms.Internals;
using Xunit;

namespace LanroRen.Tests.Jobs
{
    /// <summary>
    /// Tests in the "QSService" collection share one QSServiceFixture. xUnit does not run them in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("QSService")]
    public class QSServiceCollection : ICollectionFixture<QSServiceFixture>
    {
    }

    /// <summary>
    /// A phone on a fresh device folder, started as the host starts it. The app's process-wide database connection
    /// and translations are dropped first, as a new process would start without them.
    /// </summary>
    public sealed class Telefon : IDisposable
    {
        public Phone Phone { get; } = new Phone(TextWriter.Null);

        public string Ordner { get; } = Path.Combine(Path.GetTempPath(), "lanroren-geraet-" + Guid.NewGuid().ToString("N"));

        public string Dokumente => Path.Combine(Ordner, "Documents");

        public Telefon()
        {
            Neustart();
        }

        /// <summary>A phone whose device folder starts as a copy of another phone's (e.g. one that has logged in before).</summary>
        public Telefon(string vorlage)
        {
            // Ordner itself is never created directly. Creating each file's folder builds it, so
            // an empty template copies nothing.
            foreach (var datei in Directory.GetFiles(vorlage, "*", SearchOption.AllDirectories))
            {
                var ziel = Path.Combine(Ordner, Path.GetRelativePath(vorlage, datei));
                Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                File.Copy(datei, ziel);
            }
            Neustart();
        }

        /// <summary>Starts the app again on the same device folder.</summary>
        public void Neustart()
        {
            // The old app is quit before its connection is closed. Clearing the static field makes
            // the next start open a connection of its own.
            Phone.Quit();
            // The field is private to the app assembly and is found by name. If it is renamed,
            // feld becomes null and this line throws.
            var feld = typeof(TranslationModule).Assembly.GetType("LanroRen.Data.Datenbank").GetField("_verbindung", BindingFlags.NonPublic | BindingFlags.Static);
            (feld.GetValue(null) as SQLiteConnection)?.Close();
            feld.SetValue(null, null);
            TranslationModule.ResetTranslationModule();
            Phone.Start(Ordner);
        }

        public string Do(params string[] befehle)
        {
            foreach (var befehl in befehle)
            {
                Phone.Do(befehl);
            }
            return Phone.Screen();
        }

        /// <summary>Lets the app work (network calls, background service) until the screen shows the text.</summary>
        public string WarteAuf(string text, int sekunden = 30)
        {
            // The result of RunUntil is ignored, so on timeout the current screen is still
            // returned and the caller's assertion decides.
            MainLoop.RunUntil(() => Phone.Screen().Contains(text), TimeSpan.FromSeconds(sekunden));
            return Phone.Screen();
        }

        public string Anmelden(QSServiceFixture server, string passwort = QSServiceFixture.Password)
        {
            return Do("type entryWebService " + server.Url, "type entryUser " + QSServiceFixture.Username, "type entryPass " + passwort, "tap AuthButton");
        }

        /// <summary>Logs in and waits until the first download has filled the list page.</summary>
        public string AnmeldenUndLaden(QSServiceFixture server)
        {
            Anmelden(server);
            WarteAuf("Aktualisiert:");
            // After the first "Aktualisiert:", further background work is given time to finish
            // before the list entry is awaited.
            MainLoop.Pump(TimeSpan.FromSeconds(30));
            return WarteAuf("Paul Prüfer");
        }

        /// <summary>A phone that logged in and opened a new Kontrolle with "+", then ran the commands.</summary>
        public static Telefon MitNeuerKontrolle(QSServiceFixture server, params string[] befehle)
        {
            var telefon = new Telefon();
            telefon.AnmeldenUndLaden(server);
            telefon.Do("tap addKontrolleButton");
            telefon.WarteAuf("(BaustellenDetailsView)");
            telefon.Do(befehle);
            return telefon;
        }

        public void Dispose()
        {
            // Only the app is quit. Ordner stays on disk and can still serve as a template for
            // another Telefon.
            Phone.Quit();
        }
    }
}
