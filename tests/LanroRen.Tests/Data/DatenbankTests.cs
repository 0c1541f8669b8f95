/*
 * Round-trip tests for the generic Datenbank store, run in the device folder that TestGeraet
 * prepares. The first test builds a Kontrolle with 2 Rubriken, each holding 3 Kriterien with one
 * note file apiece. It writes the tree with its children, reads it back, and checks counts, parent
 * back-references and the flat load. The second test updates one Kriterium asynchronously and
 * deletes several Kriterien by a list of IDs. Both tests clean up in finally through Loeschen,
 * which deletes bottom-up with the IDs that the insert wrote into the same objects.
 */
using System.Collections.Generic;
using System.Linq;
using LanroRen.Data;
using LanroRen.Models;
using Xunit;

namespace LanroRen.Tests.Data
{
    public class DatenbankTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, but Vorbereiten sets up the folder only on
        /// the first call in the process, because of its bereit flag.
        /// </summary>
        public DatenbankTests()
        {
            TestGeraet.Vorbereiten();
        }

        /// <summary>
        /// Builds an unsaved tree whose IDs are still 0: 2 Rubriken × 3 Kriterien = 6 Kriterien.
        /// Only k == 1 has MaengelFlag 1, so there is one Mangel per Rubrik. Note "Notiz r.k" and
        /// file "foto_r_k.png" follow the same pattern, so a file name can be derived from its
        /// note.
        /// </summary>
        private static KontrolleModel NeueKontrolle(int auftraggeberId)
        {
            return new KontrolleModel
            {
                AuftraggeberID = auftraggeberId,
                Baumassnahme = "Kanal Nord",
                KontrollRubricken = Enumerable.Range(1, 2).Select(r => new KontrolleRubrikModel
                {
                    PruefFlag = 1,
                    KontrollKriterien = Enumerable.Range(1, 3).Select(k => new KontrolleKriteriumModel
                    {
                        PruefFlag = 1,
                        MaengelFlag = (short)(k == 1 ? 1 : 0),
                        Note = $"Notiz {r}.{k}",
                        KontrolleKriteriumNoteFiles = new List<KontrolleKriteriumNoteFileModel>
                        {
                            new KontrolleKriteriumNoteFileModel { File = $"foto_{r}_{k}.png" }
                        }
                    }).ToList()
                }).ToList()
            };
        }

        /// <summary>
        /// Deletes children before parents: note files, then Kriterien, then Rubriken, then the
        /// Kontrolle. A null Rubrik or Kriterium list is treated as empty.
        /// </summary>
        private static void Loeschen(KontrolleModel kontrolle)
        {
            foreach (var rubrik in kontrolle.KontrollRubricken ?? new List<KontrolleRubrikModel>())
            {
                foreach (var kriterium in rubrik.KontrollKriterien ?? new List<KontrolleKriteriumModel>())
                {
                    // The ID-list overload of Loeschen is called once per Kriterium, with its file
                    // IDs boxed to object.
                    new Datenbank<KontrolleKriteriumNoteFileModel>().Loeschen(kriterium.KontrolleKriteriumNoteFiles.Select(f => (object)f.ID));
                    new Datenbank<KontrolleKriteriumModel>().Loeschen(kriterium.ID);
                }
                new Datenbank<KontrolleRubrikModel>().Loeschen(rubrik.ID);
            }
            new Datenbank<KontrolleModel>().Loeschen(kontrolle.ID);
        }

        [Fact]
        public void KontrolleMitRubrikenKriterienUndNotizDateienWirdGeschriebenUndGelesen()
        {
            // The fixed ID 9101 is the value that NeueKontrolle puts into AuftraggeberID and that
            // loading with children later resolves to this row.
            var auftraggeber = new AuftraggeberModel { ID = 9101, Bezeichnung = "Stadtwerke Test" };
            new Datenbank<AuftraggeberModel>().HinzufügenOderErsetzen(auftraggeber);
            var kontrolle = NeueKontrolle(auftraggeber.ID);

            try
            {
                // With the second argument true the children are written as well; Loeschen and the
                // later assertions depend on the Rubrik and Kriterium IDs assigned here.
                new Datenbank<KontrolleModel>().Hinzufuegen(kontrolle, true);
                Assert.True(kontrolle.ID > 0);

                // The test expects the loaded tree to share instances: each Rubrik points back to
                // geladen, and each Kriterium to its Rubrik. BewertungsRubrik stays null because
                // no ID for it was set.
                var geladen = new Datenbank<KontrolleModel>().Laden(k => k.ID == kontrolle.ID, true).Single();

                Assert.Equal("Kanal Nord", geladen.Baumassnahme);
                Assert.Equal("Stadtwerke Test", geladen.Auftraggeber.Bezeichnung);
                Assert.Equal(2, geladen.KontrollRubricken.Count);
                foreach (var rubrik in geladen.KontrollRubricken)
                {
                    Assert.Same(geladen, rubrik.Kontrolle);
                    Assert.Equal(3, rubrik.KontrollKriterien.Count);
                    Assert.Null(rubrik.BewertungsRubrik);
                    foreach (var kriterium in rubrik.KontrollKriterien)
                    {
                        Assert.Equal(rubrik.ID, kriterium.KontrolleRubrikID);
                        Assert.Same(rubrik, kriterium.KontrolleRubrik);
                        // Worked example: note "Notiz 2.3" becomes "foto_2.3", then "foto_2_3",
                        // then "foto_2_3.png", the single file NeueKontrolle attached to that
                        // Kriterium.
                        Assert.Equal(kriterium.Note.Replace("Notiz ", "foto_").Replace(".", "_") + ".png",
                            kriterium.KontrolleKriteriumNoteFiles.Single().File);
                    }
                }
                // 2 Rubriken × one Kriterium with MaengelFlag 1 each = 2.
                Assert.Equal(2, geladen.KontrollRubricken.SelectMany(r => r.KontrollKriterien).Count(k => k.MaengelFlag == 1));

                // without children only the row itself
                var flach = new Datenbank<KontrolleModel>().Laden(kontrolle.ID, false);
                // Without children the navigation list and reference are expected to be null, not
                // empty.
                Assert.Null(flach.KontrollRubricken);
                Assert.Null(flach.Auftraggeber);
            }
            finally
            {
                // Cleanup uses the IDs held in the inserted objects, so it also runs when an
                // assertion above fails.
                Loeschen(kontrolle);
                new Datenbank<AuftraggeberModel>().Loeschen(auftraggeber.ID);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task AendernUndLoeschenMehrererIds()
        {
            // AuftraggeberID 0 and no Auftraggeber row, since nothing in this test reads it.
            var kontrolle = NeueKontrolle(0);
            try
            {
                var db = new Datenbank<KontrolleModel>();
                db.Hinzufuegen(kontrolle, true);

                var kriterium = kontrolle.KontrollRubricken[0].KontrollKriterien[0];
                kriterium.Note = "geändert";
                await new Datenbank<KontrolleKriteriumModel>().UpdateAsync(kriterium);
                // QuerySingle reads the row back by ID, so the assertion checks the stored value,
                // not the changed object in memory.
                Assert.Equal("geändert", new Datenbank<KontrolleKriteriumModel>().QuerySingle(kriterium.ID).Note);

                // Collects all three Kriterien of the second Rubrik. Boxing to object matches the
                // ID-list overload of Loeschen.
                var ids = kontrolle.KontrollRubricken[1].KontrollKriterien.Select(k => (object)k.ID).ToList();
                new Datenbank<KontrolleKriteriumModel>().Loeschen(ids);
                var rubrik = new Datenbank<KontrolleRubrikModel>().Laden(kontrolle.KontrollRubricken[1].ID, true);
                // Reloading with children is expected to give an empty list here, while the first
                // Rubrik still has 3, so only the listed IDs were removed.
                Assert.Empty(rubrik.KontrollKriterien);
                Assert.Equal(3, new Datenbank<KontrolleRubrikModel>().Laden(kontrolle.KontrollRubricken[0].ID, true).KontrollKriterien.Count);
            }
            finally
            {
                // This deletes the three already removed Kriterien again by ID; the test passes
                // only if deleting an ID that no longer exists does not throw.
                Loeschen(kontrolle);
            }
        }
    }
}
