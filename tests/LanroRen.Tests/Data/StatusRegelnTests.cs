/*
 * Tests the status rules for a Rubrik and the Kontrolle icon in memory, with no database involved.
 * A RubrikViewModel is built with Kriterien given as (pruefbar, mangel) flag pairs. Its Status and
 * StatusColor are then checked after setting RubrikFinishedFlag or changing a Kriterium. The Bild
 * name of KontrolleModel is checked as Geprueft, the PruefFlag of its Rubriken, AnzahlMaengel and
 * Uebertragen change.
 */
using System.Collections.Generic;
using LanroRen.Models;
using LanroRen.Views.Kontrolle;
using Xamarin.Forms;
using Xunit;

namespace LanroRen.Tests.Data
{
    public class StatusRegelnTests
    {
        /// <summary>
        /// Each tuple becomes one Kriterium with PruefFlag = pruefbar and MaengelFlag = mangel. The
        /// Rubrik itself starts with PruefFlag 0, and the Kriterien are added to KriteriumList
        /// after the RubrikViewModel is constructed.
        /// </summary>
        private static RubrikViewModel NeueRubrik(KontrolleModel kontrolle, params (short pruefbar, short mangel)[] kriterien)
        {
            var gruppe = new GruppeViewModel(new BewertungsGruppeModel { Nummer = 1, Bezeichnung = "Gruppe" });
            var rubrik = new RubrikViewModel(new BewertungsRubrikModel { Nummer = 1, Bezeichnung = "Rubrik" },
                new KontrolleRubrikModel { PruefFlag = 0 }, gruppe, kontrolle);
            foreach (var (pruefbar, mangel) in kriterien)
            {
                rubrik.KriteriumList.Add(new KriteriumViewModel(new BewertungsKriteriumModel(),
                    new KontrolleKriteriumModel { PruefFlag = pruefbar, MaengelFlag = mangel }, new KriterienKatalogModel(), rubrik, null));
            }
            return rubrik;
        }

        [Fact]
        public void RubrikStatusFolgtAbschlussPruefbarkeitUndMaengeln()
        {
            var kontrolle = new KontrolleModel();

            // A Kriterium with a Mangel still gives Unfinished (yellow), because the Rubrik is not
            // finished.
            var offen = NeueRubrik(kontrolle, (1, 1));
            offen.RecalculateStatus();
            Assert.Equal(RubrikStatus.Unfinished, offen.Status);
            Assert.Equal(Color.Yellow, offen.StatusColor);

            // No prüfbar Kriterium and finished gives FinishedEmpty (blue). Setting
            // RubrikFinishedFlag alone is expected to update Status, with no RecalculateStatus
            // call.
            var leer = NeueRubrik(kontrolle, (0, 0), (0, 0));
            leer.RubrikFinishedFlag = true;
            Assert.Equal(RubrikStatus.FinishedEmpty, leer.Status);
            Assert.Equal(Color.Blue, leer.StatusColor);

            // One prüfbar Kriterium without a Mangel gives FinishedOk (green); the non-prüfbar one
            // does not change that.
            var gut = NeueRubrik(kontrolle, (0, 0), (1, 0));
            gut.RubrikFinishedFlag = true;
            Assert.Equal(RubrikStatus.FinishedOk, gut.Status);
            Assert.Equal(Color.Green, gut.StatusColor);

            // One Mangel among prüfbare Kriterien is enough for FinishedFails (red).
            var mangel = NeueRubrik(kontrolle, (1, 0), (1, 1));
            mangel.RubrikFinishedFlag = true;
            Assert.Equal(RubrikStatus.FinishedFails, mangel.Status);
            Assert.Equal(Color.Red, mangel.StatusColor);
        }

        [Fact]
        public void AenderungEinesKriteriumsOeffnetDieRubrikWiederUndPruefbarAusLoeschtDenMangel()
        {
            var rubrik = NeueRubrik(new KontrolleModel(), (1, 1));
            rubrik.RubrikFinishedFlag = true;
            // Processing is false before the Kriterium changes; the expectations below are for
            // that state.
            rubrik.Processing = false;
            Assert.Equal(RubrikStatus.FinishedFails, rubrik.Status);

            var kriterium = rubrik.KriteriumList[0];
            // Clearing PrufFlag is expected to clear the Mangel and reset RubrikFinishedFlag,
            // taking the Rubrik from FinishedFails back to Unfinished.
            kriterium.PrufFlag = false;

            Assert.False(kriterium.MangelFlag);
            Assert.False(rubrik.RubrikFinishedFlag);
            Assert.Equal(RubrikStatus.Unfinished, rubrik.Status);
        }

        [Fact]
        public void KontrollSymbolFolgtRubrikenMaengelnUndUebertragung()
        {
            var kontrolle = new KontrolleModel
            {
                Geprueft = true,
                KontrollRubricken = new List<KontrolleRubrikModel> { new KontrolleRubrikModel { PruefFlag = 1 }, new KontrolleRubrikModel { PruefFlag = 1 } }
            };
            // Geprueft, all Rubriken with PruefFlag 1 and no Mängel give green.
            Assert.Equal("kontrolle_green.png", kontrolle.Bild);

            kontrolle.AnzahlMaengel = 2;
            Assert.Equal("kontrolle_red.png", kontrolle.Bild);

            // Uebertragen adds the _dimmed suffix; the color still follows AnzahlMaengel, red at 2
            // and green at 0.
            kontrolle.Uebertragen = true;
            Assert.Equal("kontrolle_red_dimmed.png", kontrolle.Bild);
            kontrolle.AnzahlMaengel = 0;
            Assert.Equal("kontrolle_green_dimmed.png", kontrolle.Bild);

            kontrolle.KontrollRubricken[1].PruefFlag = 0;
            // One Rubrik with PruefFlag 0 gives plain yellow even while Uebertragen is still true,
            // so yellow carries no _dimmed suffix.
            Assert.Equal("kontrolle_yellow.png", kontrolle.Bild);

            kontrolle.KontrollRubricken[1].PruefFlag = 1;
            kontrolle.Geprueft = false;
            // All Rubriken prüfbar but Geprueft false also gives yellow.
            Assert.Equal("kontrolle_yellow.png", kontrolle.Bild);
        }
    }
}
