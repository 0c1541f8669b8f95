/*
 * Holds the view models for one evaluation group and its rubrics. A group is simply an observable
 * list of rubric view models with a numbered title. Each rubric view model wraps a catalog rubric
 * and its control rubric row. It derives a colored status from the finished flag and its criteria,
 * and raises Changed so that the owning view model can save the flag.
 */
using System;
using LanroRen.Models;
using LanroRen.ViewModels;
using System.Collections.ObjectModel;
using LanroRen.Data;
using LanroRen.Utilites.Translation;
using Xamarin.Forms;

namespace LanroRen.Views.Kontrolle
{
    /// <summary>
    /// Numbered group for a grouped list view, holding its rubric view models in order.
    /// </summary>
    public class GruppeViewModel : ObservableCollection<RubrikViewModel>
    {
        public BewertungsGruppeModel GruppeModel { get; private set; }

        public string Title => GruppeModel.Nummer + ". " + GruppeModel.Bezeichnung;

        public GruppeViewModel(BewertungsGruppeModel model)
        {
            GruppeModel = model;
        }
    }

    public class RubrikViewModel : BasisViewModel
    {
        public delegate void RubrikChanged(RubrikViewModel sender, EventArgs ea);
        public event RubrikChanged Changed;

        public KontrolleModel _Kontrolle { get; private set; }

        /// <summary>
        /// Define the height of ListView for correct printing
        /// </summary>
        public int ListViewHeight { get; set; }

        public BewertungsRubrikModel RubrikModel { get; private set; }

        public KontrolleRubrikModel KontrolleRubrikModel { get; private set; }

        public GruppeViewModel ParentGruppe { get; private set; }

        public ObservableCollection<KriteriumViewModel> KriteriumList { get; private set; }

        private RubrikStatus _status;
        public RubrikStatus Status
        {
            get { return _status; }
            set
            {
                SetzeEigenschaft(ref _status, value);
                // The color depends on Status, so bound colors are notified together with it.
                OnPropertyChanged("StatusColor");
            }
        }

        public Color StatusColor
        {
            get
            {
                switch (Status)
                {
                    case RubrikStatus.FinishedOk:
                        return Color.Green;
                    case RubrikStatus.FinishedFails:
                        return Color.Red;
                    case RubrikStatus.FinishedEmpty:
                        return Color.Blue;
                    default:
                        return Color.Yellow;
                }
            }
        }

        public void
            RecalculateStatus()
        {
            // Unfinished when not marked finished. Otherwise it starts as FinishedEmpty, turns
            // FinishedOk at the first checked criterion, and FinishedFails at a checked criterion
            // with a defect, which ends the loop. For example, criteria (unchecked, checked,
            // checked with defect) give FinishedFails.
            var currentStatus = RubrikStatus.Unfinished;
            if (RubrikFinishedFlag)
            {
                currentStatus = RubrikStatus.FinishedEmpty;
                foreach (var kriteriumViewModel in KriteriumList)
                {
                    if (kriteriumViewModel.PrufFlag)
                    {
                        currentStatus = RubrikStatus.FinishedOk;
                        if (kriteriumViewModel.MangelFlag)
                        {
                            currentStatus = RubrikStatus.FinishedFails;
                            break;
                        }
                    }
                }
            }
            if (currentStatus != Status)
            {
                Status = currentStatus;
            }
        }

        private string interneBemerkung;
        /// <summary>
        /// Kriteriuen unverbindlichen Bemerkungen()
        /// </summary>
        public string InterneBemerkung
        {
            get { return interneBemerkung; }
            set { SetzeEigenschaft(ref interneBemerkung, value); }
        }

        /// <summary>
        /// Copies the note into the control rubric row and saves it right away on the calling
        /// thread, apart from the Changed event.
        /// </summary>
        public void IntBemerkSpeichern()
        {
            KontrolleRubrikModel.interneBemerkung =
            InterneBemerkung;
            new Datenbank<KontrolleRubrikModel>().Update(KontrolleRubrikModel);
        }

        private bool _rubrikFinishedFlag;

        public bool RubrikFinishedFlag
        {
            // Reads the saved flag, so the backing field is used only for change notification.
            get { return KontrolleRubrikModel.PruefFlag==1; }
            set
            {
                var intValue = (short)(value ? 1 : 0);
                // Changed fires only when the stored value actually changes; KontrolleViewModel
                // saves the row in response.
                if (KontrolleRubrikModel.PruefFlag != intValue)
                {
                    KontrolleRubrikModel.PruefFlag = intValue;

                    if (Changed != null)
                        Changed(this, new EventArgs());
                }
                SetzeEigenschaft(ref _rubrikFinishedFlag, value);
                // Recomputes status on every set, even when the value is unchanged.
                RecalculateStatus();
            }
        }

        public string Title => OrdnungsNummer + ". " + RubrikModel.Bezeichnung;

        /// <summary>
        /// Group number, then rubric number; for example, group 2 and rubric 3 give 2.3, and Title
        /// becomes "2.3. " followed by the rubric name.
        /// </summary>
        public string OrdnungsNummer => ParentGruppe.GruppeModel.Nummer + "." + RubrikModel.Nummer;


        public RubrikViewModel(BewertungsRubrikModel model, KontrolleRubrikModel kontrolleRubrikModel,
            GruppeViewModel parent, KontrolleModel kontrolle)
        {
            RubrikModel = model;
            KontrolleRubrikModel = kontrolleRubrikModel;
            ParentGruppe = parent;
            KriteriumList = new ObservableCollection<KriteriumViewModel>();
            Processing = true;
            // Starts from the saved note and finished flag of the control rubric row.
            InterneBemerkung = KontrolleRubrikModel.interneBemerkung;
            _rubrikFinishedFlag = KontrolleRubrikModel.PruefFlag == 1;
            _Kontrolle = kontrolle;
        }

        private bool _processing;
        public bool Processing
        {
            get { return _processing; }
            set { SetzeEigenschaft(ref _processing, value); }
        }
        private bool edit;

        public bool Edit
        {
            get
            {
                // When a control is set, editing depends only on whether it has been transferred,
                // and the value written by the setter is ignored.
                if (_Kontrolle != null)
                {
                    return !_Kontrolle.Uebertragen;
                }
                return edit;
            }
            set
            {
                SetzeEigenschaft(ref edit, value);
            }
        }
    }
}
