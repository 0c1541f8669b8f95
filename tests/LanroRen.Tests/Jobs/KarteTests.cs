/*
 * Tests the map page for choosing a Kontrolle's address. The constructor pins the phone's position
 * through LANROREN_GPS, and Dispose clears the variable again; xUnit builds a new instance for
 * each test, so every test runs at the same position. MitKarte creates a Kontrolle, opens the map
 * and waits until the address of that position appears. The tests tap points, zoom and open pins,
 * then check whether saving writes street, postcode and place into the details page, and when it
 * asks or reports an error.
 */
using System;
using Xunit;

namespace LanroRen.Tests.Jobs
{
    /// <summary>The phone stands in Kassel (LANROREN_GPS); the map page, its renderer and the address file answer as on the device.</summary>
    [Collection("QSService")]
    public class KarteTests : IDisposable
    {
        private readonly QSServiceFixture server;

        public KarteTests(QSServiceFixture server)
        {
            this.server = server;
            // Set before any phone is built, so that the phone reads this position.
            Environment.SetEnvironmentVariable("LANROREN_GPS", "51.3300,9.4930");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("LANROREN_GPS", null);
        }

        /// <summary>Logs in, creates a Kontrolle of the Auftraggeber named (its Firma chosen by itself) and opens the map at the phone's position.</summary>
        private Telefon MitKarte(params string[] auftraggeberWaehlen)
        {
            // With no commands, the default Auftraggeber stays; the commands passed can pick
            // another one first.
            var telefon = Telefon.MitNeuerKontrolle(server, auftraggeberWaehlen);
            telefon.Do("tap Baustellenart", "tap Kabelverlegung", "tap adresseButton");
            // Tests start only after the address of the phone's own position is shown.
            Assert.Contains("Ort: Holländische Straße 86,34127 Kassel", telefon.WarteAuf("Ort:"));
            return telefon;
        }

        [Fact]
        public void PointTappedOnTheMapGivesTheAddressOfTheKontrolle()
        {
            using (var telefon = MitKarte())
            {
                telefon.Do("map tap 51.3188 9.4983");
                telefon.WarteAuf("Ort: Obere Königsstraße 8,34117 Kassel (Mitte)");
                var screen = telefon.Do("tap Speichern");
                // With a street label active, saving asks whether the street should be taken over
                // too.
                Assert.Contains("--- Alert: Straße übernehmen?: Soll die Straße mit übernommen werden?", screen);

                screen = telefon.Do("answer Ja");
                Assert.Contains("(BaustellenDetailsView)", screen);
                Assert.Contains("strasseEntry []: \"Obere Königsstraße 8\"", screen);
                Assert.Contains("plzEntry []: \"34117\"", screen);
                Assert.Contains("ortEntry []: \"Kassel (Mitte)\"", screen);
            }
        }

        [Fact]
        public void StoredLocationsOfTheAuftraggeberShowWhenZoomedInAndTheirPinGivesTheStreet()
        {
            using (var telefon = MitKarte())
            {
                // The last number is the zoom span: stored locations appear at 0.3 but not at 5,
                // and a location may still be missing at 0.3.
                Assert.DoesNotContain("Königsplatz", telefon.Do("map zoom 51.3155 9.4977 5"));
                Assert.DoesNotContain("Vellmar Mitte", telefon.Do("map zoom 51.356 9.47 0.3"));

                // the phone's own pin is selected; the stored "Holländische Straße" shares only its longitude
                telefon.Do("map info Holländische Straße 86");
                // The stored location appears only when zoomed in close.
                Assert.Contains("pin \"Holländische Straße\"", telefon.Do("map zoom 51.329 9.493 0.3"));
                Assert.DoesNotContain("pin \"Holländische Straße\"", telefon.Do("map zoom 51.329 9.493 5"));

                Assert.Contains("pin \"Königsplatz\" Fernwärme Königsplatz, Abschnitt 2", telefon.Do("map zoom 51.3155 9.4977 0.3"));

                // Opening a stored pin's info takes its street and postcode into the details page
                // and returns there.
                telefon.Do("map info Königsplatz");
                var screen = telefon.WarteAuf("(BaustellenDetailsView)");
                Assert.Contains("strasseEntry []: \"Königsplatz\"", screen);
                Assert.Contains("plzEntry []: \"34117\"", screen);
            }
        }

        [Fact]
        public void WithoutAnActiveStreetLabelSavingTakesNoStreetAndDoesNotAsk()
        {
            // This Auftraggeber has no active street label, according to the test's name.
            using (var telefon = MitKarte("tap Auftraggeber", "tap Netzbau Fulda-Werra"))
            {
                telefon.Do("map tap 51.3188 9.4983");
                telefon.WarteAuf("Ort: Obere Königsstraße");
                var screen = telefon.Do("tap Speichern");
                Assert.DoesNotContain("--- Alert", screen);
                Assert.Contains("strasseEntry []: \"\"", screen);
                Assert.Contains("plzEntry []: \"34117\"", screen);
            }
        }

        [Fact]
        public void PointWithoutAddressIsReportedAndChangesNothing()
        {
            using (var telefon = MitKarte())
            {
                // Tapping a point where the lookup finds no address must raise an alert and leave
                // the postcode empty.
                telefon.Do("map tap 54.5 5.0");
                var screen = telefon.WarteAuf("--- Alert");
                Assert.Contains("--- Alert: Adresse ermitteln: Es konnte keine Adresse an diesem Punkt ermittelt werden.", screen);

                screen = telefon.Do("answer OK", "tap Speichern");
                Assert.Contains("(BaustellenDetailsView)", screen);
                Assert.Contains("plzEntry []: \"\"", screen);
            }
        }
    }
}
