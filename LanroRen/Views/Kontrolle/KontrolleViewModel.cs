/*
 * Builds and persists the evaluation tree for one control: groups, their rubrics and each rubric's
 * criteria, all matched to the catalog of the control's client and site type. The constructor
 * reads catalog and control rows inside a database transaction. It reuses control rubric and
 * criterion rows already in memory or in the database, and inserts new ones where none exist. The
 * finished tree is published to GruppeList on the UI thread. Change events from rubric, criterion,
 * note and file view models are wired to handlers that write the changed row back on a background
 * task.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.ViewModels;
using LanroRen.Utilites;
using LanroRen.Utilites.Translation;
using System.Collections.Generic;
using Xamarin.Forms;

namespace LanroRen.Views.Kontrolle
{
    /// <summary>
    /// Root view model of a control screen; SaveEvent is its ISaveableViewModel save entry and
    /// skips controls that are already transferred.
    /// </summary>
    public class KontrolleViewModel : BasisViewModel, ISaveableViewModel
    {
        #region Property
        public delegate void LoadingFinishedDelegate();
        /// <summary>
        /// Raised on the UI thread once GruppeList is filled, after the whole tree has been built.
        /// </summary>
        public event LoadingFinishedDelegate OnLoadingFinished;
        public KontrolleModel Kontrolle { get; set; }

        private ObservableCollection<GruppeViewModel> gruppeList;
        private bool _processing;

        public string AllgemeineNotiz
        {
            get { return Kontrolle?.AllgemeineNotizen; }
            set
            {
                // Writes straight into Kontrolle, so this setter requires Kontrolle to be set;
                // saving happens only through SaveEvent.
                Kontrolle.AllgemeineNotizen = value;
                OnPropertyChanged("AllgemeineNotiz");
            }
        }

        #endregion

        #region Constructor

        public KontrolleViewModel(KontrolleModel kontrolle)
        {
            // Stays true until the UI-thread callback at the end of the transaction has published
            // GruppeList.
            Processing = true;
            Kontrolle = kontrolle;
            KontrolleTransferHelper.LadeKontrollKriterien(kontrolle, true);
            var auftraggeberID = Kontrolle.AuftraggeberID;
            var baustellenArtID = Kontrolle.BaustellenArtID;
            // The rubric and criterion queries below read Auftraggeber.MasterCatalogId, so the
            // client record is loaded here when the control does not carry it.
            if (kontrolle.Auftraggeber == null)
            {
                kontrolle.Auftraggeber = new Datenbank<AuftraggeberModel>().Laden(Kontrolle.AuftraggeberID);
            }
            var gruppesTempList = new List<GruppeViewModel>();
            //alles aus der Datenbank im speicher laden
            var gruppes = new List<BewertungsGruppeModel>();
            var rubriks = new List<BewertungsRubrikModel>();
            var kriteriums = new List<BewertungsKriteriumModel>();

            // All reads and the inserts of new control rubric and criterion rows run inside one
            // transaction on the control table.
            Datenbank<KontrolleModel>.Transaction(() =>
            {
                //load
                var gruppenDB = new Datenbank<BewertungsGruppeModel>();
                var rubrikDB = new Datenbank<BewertungsRubrikModel>();
                var kriteriumDB = new Datenbank<BewertungsKriteriumModel>();
                var kontrollRubrikDB = new Datenbank<KontrolleRubrikModel>();
                var kontrollKriteriumDB = new Datenbank<KontrolleKriteriumModel>();

                var allGruppes = gruppenDB.Laden().OrderBy(g => g.Nummer).ToList();
                // Catalog entries for this client and site type; GetKriteriumViewModel takes each
                // criterion's points and escalation stage from these.
                var tbl_KriterienKatalog = new Datenbank<KriterienKatalogModel>().Query<KriterienKatalogModel>(
                    "SELECT * FROM [KriterienKatalogModel] WHERE [AuftraggeberID] =? AND [BaustellenArtID] =?;", auftraggeberID,
                    baustellenArtID).ToList();
                // Distinct rubrics that own at least one criterion listed in the catalog for this
                // client and site type, limited to the client's master catalog.
                rubriks =rubrikDB.Query<BewertungsRubrikModel>(
                    "select distinct rubrik.* from [BewertungsRubrikModel] rubrik "
                    +"join [BewertungsKriteriumModel] krit on krit.BewertungsRubrikID=rubrik.ID "
                    +"join [KriterienKatalogModel] kk on kk.BewertungsKriteriumID = krit.ID  where kk.[AuftraggeberID] =? AND kk.[BaustellenArtID] =? and rubrik.MasterCatalogId=?", auftraggeberID, baustellenArtID, kontrolle.Auftraggeber.MasterCatalogId)
                    .ToList();
                foreach (var r in rubriks)
                {
                    var gruppeID = r.BewertungsGruppeID;
                    // Collects each group that owns one of these rubrics exactly once, taken from
                    // the full group list.
                    if (gruppes.All(g => g.ID != gruppeID))
                    {
                        var gruppe = allGruppes.SingleOrDefault(g => g.ID == gruppeID);
                        gruppes.Add(gruppe);
                    }
                }
                // Same joins and filters as the rubric query, but returns the distinct criteria
                // themselves.
                kriteriums =kriteriumDB.Query<BewertungsKriteriumModel>("select distinct krit.* from [BewertungsRubrikModel] rubrik "
+"join [BewertungsKriteriumModel] krit on krit.BewertungsRubrikID=rubrik.ID "
                    +"join [KriterienKatalogModel] kk on kk.BewertungsKriteriumID = krit.ID  where kk.[AuftraggeberID] =? AND kk.[BaustellenArtID] =? and rubrik.MasterCatalogId=?", auftraggeberID, baustellenArtID, kontrolle.Auftraggeber.MasterCatalogId)
                    .ToList();

                // Saved control rubric rows of this control, used below only when the control's
                // in-memory list has no row for a rubric.
                var kontrolleRubriks =
                    kontrollRubrikDB.Query<KontrolleRubrikModel>(
                        "SELECT * FROM [KontrolleRubrikModel] WHERE [KontrolleID] =?;", Kontrolle.ID)
                        .ToList();

                // With no matching rubrics no groups are built, and GruppeList ends up as an empty
                // collection.
                if (rubriks.Count > 0)
                {
                    var masterCatalogID = kontrolle.Auftraggeber.MasterCatalogId;

                    var kr = new Datenbank<KontrolleRubrikModel>();
                    var kk = new Datenbank<KontrolleKriteriumModel>();
                    var eskalationsStufeModels = new Datenbank<EskalationsStufeModel>().Laden();

                    foreach (var bewertungsGruppeModel in gruppes.OrderBy(g => g.Nummer))
                    {
                        var gruppe = new GruppeViewModel(bewertungsGruppeModel);
                        if (Kontrolle.KontrollRubricken == null)
                        {
                            Kontrolle.KontrollRubricken = new List<KontrolleRubrikModel>();
                        }

                        foreach (var bewertungsRubrikModel in rubriks
                            .Where(
                                r =>
                                    r.BewertungsGruppeID == bewertungsGruppeModel.ID &&
                                    r.MasterCatalogId == masterCatalogID)
                            .OrderBy(r => r.Nummer))
                        {
                            // A control rubric row is found in the control's in-memory list first,
                            // then among the saved rows, and only then created and inserted. This
                            // gives each rubric one row per control.
                            KontrolleRubrikModel kontrolleRubrik =
                                Kontrolle.KontrollRubricken.FirstOrDefault(
                                    r => r.BewertungsRubrikID == bewertungsRubrikModel.ID);
                            if (kontrolleRubrik == null)
                            {
                                kontrolleRubrik = kontrolleRubriks.SingleOrDefault(
                                    r =>
                                        r.KontrolleID == Kontrolle.ID &&
                                        r.BewertungsRubrikID == bewertungsRubrikModel.ID);
                            }
                            if (kontrolleRubrik == null)
                            {
                                kontrolleRubrik = new KontrolleRubrikModel()
                                {
                                    BewertungsRubrikID = bewertungsRubrikModel.ID,
                                    KontrolleID = Kontrolle.ID,
                                    PruefFlag = 0,
                                };
                                Kontrolle.KontrollRubricken.Add(kontrolleRubrik);
                                kr.Hinzufuegen(kontrolleRubrik);
                            }
                            // GetKriteriumViewModel adds new criterion rows to this list, so it
                            // must exist before any criterion is processed.
                            if (kontrolleRubrik.KontrollKriterien == null)
                            {
                                kontrolleRubrik.KontrollKriterien = new List<KontrolleKriteriumModel>();
                            }
                            var rubrikViewModel = new RubrikViewModel(bewertungsRubrikModel, kontrolleRubrik, gruppe, this.Kontrolle);
                            // Saved criterion rows of this control rubric, passed on as the second
                            // lookup source for each criterion.
                            var list =
                                kontrollKriteriumDB.Query<KontrolleKriteriumModel>(
                                    "SELECT * FROM [KontrolleKriteriumModel] WHERE [KontrolleRubrikID] =?;",
                                    kontrolleRubrik.ID).ToList();
                            //Alle interne Kriterien unter dieser Rubrik
                            foreach (
                                var bewertungsKriteriumModel in
                                    kriteriums.Where(k => k.BewertungsRubrikID == bewertungsRubrikModel.ID)
                                        .OrderBy(k => k.Kennzahl)
                                        .ToList())
                            {
                                var kriteriumViewModel = GetKriteriumViewModel(tbl_KriterienKatalog, kk, eskalationsStufeModels, kontrolleRubrik, rubrikViewModel,
                                    list,
                                    bewertungsKriteriumModel);

                                rubrikViewModel.KriteriumList.Add(kriteriumViewModel);
                            }


                            gruppe.Add(rubrikViewModel);

                            // Whenever the rubric's finished flag changes, its control rubric row
                            // is saved through RubrikViewModelOnChanged.
                            rubrikViewModel.Changed += RubrikViewModelOnChanged;
                        }

                        gruppesTempList.Add(gruppe);
                    }
                }

                // Status is recomputed only after every criterion has been added, because it is
                // derived from KriteriumList and the rubric's finished flag.
                foreach (var gr in gruppesTempList)
                {
                    foreach (var r in gr)
                    {
                        r.RecalculateStatus();
                    }
                }

                // Collections bound to the view are created and filled on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    GruppeList = new ObservableCollection<GruppeViewModel>();
                    foreach (var g in gruppesTempList)
                    {
                        GruppeList.Add(g);
                    }

                    if (OnLoadingFinished != null)
                        OnLoadingFinished();
                    Processing = false;
                });
            });
        }

        /// <summary>
        /// Resolves or creates the control criterion row for one catalog criterion and builds its
        /// view model. It loads the criterion's note files and wires the change handlers.
        /// </summary>
        private KriteriumViewModel GetKriteriumViewModel(List<KriterienKatalogModel> tbl_KriterienKatalog, Datenbank<KontrolleKriteriumModel> kontrolleKriteriumDB, IEnumerable<EskalationsStufeModel> tbl_EskalationsStufeModels, KontrolleRubrikModel kRubrikModel, RubrikViewModel rubrikViewModel, List<KontrolleKriteriumModel> kontrolleKriteriumsTable, BewertungsKriteriumModel bewertungsKriteriumModel)
        {
            KontrolleKriteriumModel kontrolleKriteriumModel =
                kRubrikModel.KontrollKriterien.FirstOrDefault(k => k.BewertungsKriteriumID == bewertungsKriteriumModel.ID);
            // Fallback order is the rubric's in-memory criteria, then the saved rows, then a new
            // row that is added to the rubric and inserted.
            if (kontrolleKriteriumModel == null)
            {
                kontrolleKriteriumModel =
                    kontrolleKriteriumsTable.SingleOrDefault(
                        r =>
                            r.KontrolleRubrikID == kRubrikModel.ID &&
                            r.BewertungsKriteriumID == bewertungsKriteriumModel.ID);
            }
            if (kontrolleKriteriumModel == null)
            {
                kontrolleKriteriumModel = new KontrolleKriteriumModel()
                {
                    KontrolleRubrikID = kRubrikModel.ID,
                    BewertungsKriteriumID = bewertungsKriteriumModel.ID,
                };
                kRubrikModel.KontrollKriterien.Add(kontrolleKriteriumModel);

                kontrolleKriteriumDB.Hinzufuegen(kontrolleKriteriumModel, false);
            }
            //Das bewertungsKriteriumModel mit dem kontrolleKriteriumModel verbinden
            if (kontrolleKriteriumModel.BewertungsKriterium == null)
            {
                kontrolleKriteriumModel.BewertungsKriterium = bewertungsKriteriumModel;
            }
            var data = tbl_KriterienKatalog.FirstOrDefault(d => d.BewertungsKriteriumID == bewertungsKriteriumModel.ID);
            // The catalog entry's points take precedence over the criterion's Soll value. For
            // example, catalog points null and Soll 5 gives Punkte 5. If both are null, Punkte
            // keeps its loaded value.
            if (data.Punkte.HasValue)
            {
                kontrolleKriteriumModel.Punkte = data.Punkte;
            }
            else if (bewertungsKriteriumModel.Soll.HasValue)
            {
                kontrolleKriteriumModel.Punkte = bewertungsKriteriumModel.Soll;
            }
            EskalationsStufeModel eskalationsStufeModel=null;
            // The escalation stage comes from the catalog entry; without a stage ID the view model
            // gets null.
            if (data.EskalationsStufeID.HasValue)
            {
                eskalationsStufeModel =
                    tbl_EskalationsStufeModels.FirstOrDefault(d => d.ID == data.EskalationsStufeID);
            }
            var kriteriumViewModel = new KriteriumViewModel(bewertungsKriteriumModel, kontrolleKriteriumModel,
                data, rubrikViewModel, eskalationsStufeModel);

            // Note files attached to this control criterion; each file change triggers a save
            // through FileViewModelOnChanged.
            var filesQuery = Datenbank.verbindung.Query<KontrolleKriteriumNoteFileModel>(
                "select * from KontrolleKriteriumNoteFileModel where KontrolleKriteriumID=?", kontrolleKriteriumModel.ID);
            foreach (var f in filesQuery)
            {
                var fv = new KriteriumNoteFilesViewModel(f, kriteriumViewModel.Note);
                kriteriumViewModel.Note.NoteFilesList.Add(fv);
                fv.Changed += FileViewModelOnChanged;
            }


            kriteriumViewModel.Changed += KriteriumViewModelOnChanged;
            kriteriumViewModel.Note.Changed += NoteOnChanged;
            return kriteriumViewModel;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks whether a control may be opened. It fails when no client or site type is chosen,
        /// or when the control is already transferred. If several checks fail, the message of the
        /// last failing check remains.
        /// </summary>
        public static CheckResult CheckIfAllIsReadyToOpen(KontrolleModel kontrolle)
        {
            var result = new CheckResult()
            {
                CheckIsOK = true
            };

            if (kontrolle.AuftraggeberID <= 0)
            {
                result.CheckIsOK = false;
                result.Message = TranslationModule.GetInstance()
                    .Translate("LanroRen.Bitte wählen Sie zuerst einen Auftraggeber aus!",
                        "First, set up Auftraggeber.");
            }
            if (kontrolle.BaustellenArtID <= 0)
            {
                result.CheckIsOK = false;
                result.Message = TranslationModule.GetInstance()
                    .Translate("LanroRen.Bitte wählen Sie zuerst eine Baustellenart aus!",
                        "First, set up Baustellen Art.");
            }
            if (kontrolle.Uebertragen)
            {
                result.CheckIsOK = false;
                result.Message = "Diese Funktion ist bei übertragenen Kontrollen nicht verfügbar.";
            }
            return result;
        }

        /// <summary>
        /// Refreshes the parent criterion's note state and saves the criterion row on a background
        /// task, off the UI thread.
        /// </summary>
        private void NoteOnChanged(KriteriumNoteViewModel sender, EventArgs ea)
        {
            Task.Run(() =>
            {
                var kontrolleKriteriumModel = sender.ParentKriterium.KontrolleKriteriumModel;
                sender.ParentKriterium.NoteStateChanged();
                sender.ParentKriterium.NoteChanged();
                new Datenbank<KontrolleKriteriumModel>().Update(kontrolleKriteriumModel);
            });
        }

        /// <summary>
        /// Refreshes the note state of the criterion owning the file, then saves the file row, on a
        /// background task.
        /// </summary>
        private void FileViewModelOnChanged(KriteriumNoteFilesViewModel sender, EventArgs ea)
        {
            Task.Run(() =>
            {
                var kontrolleKriteriumNoteFileModel = sender.KontrolleKriteriumNoteFileModel;
                sender.ParentNote.ParentKriterium.NoteStateChanged();
                sender.ParentNote.ParentKriterium.NoteChanged();
                new Datenbank<KontrolleKriteriumNoteFileModel>().Update(kontrolleKriteriumNoteFileModel);
            });
        }

        private void KriteriumViewModelOnChanged(KriteriumViewModel sender, EventArgs ea)
        {
            Task.Run(() =>
            {
                var kontrolleKriteriumModel = sender.KontrolleKriteriumModel;
                // A defect flag of 1 stamps the current time as defect date on every change; any
                // other value clears the date before the row is saved.
                if (kontrolleKriteriumModel.MaengelFlag == 1)
                {
                    kontrolleKriteriumModel.MaengelDatum = DateTime.Now;
                }
                else
                {
                    kontrolleKriteriumModel.MaengelDatum = null;
                }
                new Datenbank<KontrolleKriteriumModel>().Update(kontrolleKriteriumModel);
            });
        }

        /// <summary>
        /// Saves the control rubric row on a background task after its finished flag has changed.
        /// </summary>
        private void RubrikViewModelOnChanged(RubrikViewModel sender, EventArgs ea)
        {
            Task.Run(() =>
            {
                var kontrolleRubrikModel = sender.KontrolleRubrikModel;
                new Datenbank<KontrolleRubrikModel>().Update(kontrolleRubrikModel);
            });
        }
        #region Speichern
        public void SaveEvent(object sender, EventArgs e)
        {
            if (Kontrolle.Uebertragen)
            {
                return;
            }
            // Inserts the control or replaces its existing row; nested rubric and criterion rows
            // are saved by the change handlers instead.
            new Datenbank<KontrolleModel>().HinzufügenOderErsetzen(this.Kontrolle);
        }
        #endregion
        #endregion


        public ObservableCollection<GruppeViewModel> GruppeList
        {
            get { return gruppeList; }
            set { SetzeEigenschaft(ref gruppeList, value); }
        }

        public bool Processing
        {
            get { return _processing; }
            set { SetzeEigenschaft(ref _processing, value); }
        }
    }
}
