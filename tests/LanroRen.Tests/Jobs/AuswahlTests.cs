/*
 * Checks how choice lists behave on the details page of a Kontrolle, through the shared QSService
 * fixture. Each test drives a Telefon with text commands and inspects the screen dump string each
 * call returns: a single-choice list filtered by its search must replace the earlier choice, and a
 * multi-choice list must keep entries that the filter hides, as well as an empty selection.
 */
using Xunit;

namespace LanroRen.Tests.Jobs
{
    [Collection("QSService")]
    public class AuswahlTests
    {
        private readonly QSServiceFixture server;

        public AuswahlTests(QSServiceFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Each test starts from a new Kontrolle whose Baustellenart is already chosen, so that
        /// Kontrollart and Ansprechpartner can be picked.
        /// </summary>
        private Telefon MitNeuerKontrolle()
        {
            return Telefon.MitNeuerKontrolle(server, "tap Baustellenart", "tap Kabelverlegung");
        }

        [Fact]
        public void SingleSelectionThroughTheSearchReplacesTheFormerChoice()
        {
            using (var telefon = MitNeuerKontrolle())
            {
                // After Abnahmekontrolle is chosen, the list is reopened and filtered with
                // "regel", which hides the former choice.
                var screen = telefon.Do("tap Kontrollart", "tap Abnahmekontrolle", "tap Kontrollart", "type Search regel");
                Assert.Contains("Regelkontrolle", screen);
                Assert.DoesNotContain("Abnahmekontrolle", screen);

                screen = telefon.Do("tap Regelkontrolle");
                Assert.Contains("(BaustellenDetailsView)", screen);
                Assert.Contains("Regelkontrolle", screen);
                screen = telefon.Do("tap Kontrollart");
                // "| ✔" marks a chosen row, so only the new entry may carry it.
                Assert.Contains("Regelkontrolle | ✔", screen);
                Assert.DoesNotContain("Abnahmekontrolle | ✔", screen);
            }
        }

        [Fact]
        public void MultipleSelectionKeepsChoicesHiddenByTheSearchAndAnEmptyChoice()
        {
            using (var telefon = MitNeuerKontrolle())
            {
                // The first person is chosen and the search then narrows the list to the second,
                // who is added; the saved value must list both, joined by "; ".
                var screen = telefon.Do("tap Ansprechpartner", "tap Becker", "type Search schu", "tap Schulz", "tap Speichern");
                Assert.Contains("Becker, Max; Schulz, Anna", screen);

                // Tapping both again clears the selection; after Neustart the empty choice must
                // come back from storage rather than the old one.
                telefon.Do("tap Ansprechpartner", "tap Becker", "tap Schulz", "tap Speichern", "back");
                telefon.Neustart();
                telefon.Do("tap Bauunternehmen Schmitt GmbH");
                telefon.WarteAuf("(BaustellenDetailsView)");
                screen = telefon.Do("tap Ansprechpartner");
                Assert.Contains("Becker, Max", screen);
                Assert.DoesNotContain("✔", screen);
            }
        }
    }
}
