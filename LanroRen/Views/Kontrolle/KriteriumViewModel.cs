/*
 * View models for one criterion row of an inspection rubric, and for each file attached to that
 * criterion's note. KriteriumViewModel wraps the catalog entry, the criterion and the
 * per-inspection result model. Its check and defect flags are stored as 0/1 shorts in the result
 * model. Changing them raises Changed and asks the parent rubric to recalculate its status. Its
 * own Changed handler clears the rubric's finished flag. KriteriumNoteFilesViewModel removes a
 * file from its parent note's list and notifies the owning criterion, while the file and its
 * database row are deleted in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanroRen.Data.Interfaces;
using LanroRen.Models;
using LanroRen.Utilites.Extensions;
using LanroRen.ViewModels;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using LanroRen.Utilites.Translation;
using LanroRen.Data;
using LanroRen.Utilites;
using System.IO;

namespace LanroRen.Views.Kontrolle
{
    public class KriteriumViewModel : BasisViewModel
    {
        /// <summary>
        /// These backing fields only feed SetzeEigenschaft for change notification; the getters
        /// read the flags from KontrolleKriteriumModel instead.
        /// </summary>
        private bool _prufFlag = false;
        private bool _mangelFlag = false;

        public delegate void KriteriumChanged(KriteriumViewModel sender, EventArgs ea);

        public event KriteriumChanged Changed;
        public LanroRen.Models.KriterienKatalogModel KriterienKatalogModel { get; private set; }
        public LanroRen.Models.BewertungsKriteriumModel KriteriumModel { get; private set; }
        public LanroRen.Models.KontrolleKriteriumModel KontrolleKriteriumModel { get; private set; }
        
        public RubrikViewModel ParentRubrik { get; private set; }

        public EskalationsStufeModel EskalationStufe { get; private set; }
        private string setimages;
        public string Setimages
        {
            get { return setimages; }
            set { this.SetzeEigenschaft(ref setimages, value, nameof(Setimages)); }
        }
        public bool PrufFlag
        {
            get { return (KontrolleKriteriumModel.PruefFlag == 1); }
            set
            {
                //make a temporary copy of the mfag
                var Mangel = MangelFlag;
                //then we uncheck the mangel flag first
                if (value == false)
                {
                    // Unchecking clears the defect first, through its setter, so a set defect flag
                    // is written back to 0 and may already prompt about notes.
                    MangelFlag = false;
                }

                // The getter derives this value from Edit and PrufFlag, so this assignment only
                // raises a notification through the backing field.
                EditMaengelSwitch = value;

                this.SetzeEigenschaft(ref _prufFlag, value, nameof(PrufFlag));
                // The model stores the flag as a short: true becomes 1 and false becomes 0.
                short newValue = (short)(value == true ? 1 : 0);
                if (KontrolleKriteriumModel.PruefFlag != newValue)
                {
                    KontrolleKriteriumModel.PruefFlag = newValue;
                    OnPropertyChanged(nameof(PrufFlag));
                    OnPropertyChanged(nameof(EditMaengelSwitch));
                    Changed?.Invoke(this, new EventArgs());
                    // The notes prompt is only needed when unchecking and no defect was set
                    // before, because clearing a set defect above already prompts through
                    // MangelFlag's setter.
                    if (KontrolleKriteriumModel.PruefFlag != 1 && !Mangel)
                    { 
                        CheckForNotes(this);
                    }
                }
                // The rubric is recalculated even when the value did not change.
                ParentRubrik.RecalculateStatus();
            }
        }

        public bool MangelFlag
        {
            get { return (KontrolleKriteriumModel.MaengelFlag == 1); }
            set
            {
                this.SetzeEigenschaft(ref _mangelFlag, value, nameof(MangelFlag));

                short newValue = (short)(value == true ? 1 : 0);
                if (KontrolleKriteriumModel.MaengelFlag != newValue)
                {
                    KontrolleKriteriumModel.MaengelFlag = newValue;
                    OnPropertyChanged(nameof(MangelFlag));
                    // The defect date is stamped on every change, including when the defect is
                    // cleared.
                    KontrolleKriteriumModel.MaengelDatum = DateTime.Now;
                    Changed?.Invoke(this, new EventArgs());
                    CheckForNotes(this);
                }
                ParentRubrik.RecalculateStatus();
            }
        }
        private const uint alpha = 255;
        public Color EskalationColor
        {
            get
            {
                if (EskalationStufe != null)
                {
                    // FromUint takes ARGB, so 255 shifted into the top byte makes the colour
                    // opaque. For example, a Farbe of 0x00FF00 gives 0xFF00FF00.
                    return Color.FromUint(alpha << 24 | (uint)EskalationStufe.Farbe);
                }
                else
                {
                    return Color.Transparent;
                }
            }
        }

        public KriteriumViewModel(LanroRen.Models.BewertungsKriteriumModel model,
            LanroRen.Models.KontrolleKriteriumModel kontrolleKriteriumModel,
            LanroRen.Models.KriterienKatalogModel katalogModel,
            RubrikViewModel parent,EskalationsStufeModel eskalation)
        {
            KriteriumModel = model;
            KontrolleKriteriumModel = kontrolleKriteriumModel;
            KriterienKatalogModel = katalogModel;
            ParentRubrik = parent;
            EskalationStufe = eskalation;
            // Editing is the negation of the parent inspection's Uebertragen flag.
            Edit = !parent._Kontrolle.Uebertragen;
            Note = new KriteriumNoteViewModel(this);
            // The view model subscribes to its own event, so every flag or note change passes
            // through the handler below.
            Changed += KriteriumViewModel_Changed;
        }

        private void KriteriumViewModel_Changed(KriteriumViewModel sender, EventArgs ea)
        {
            // While the rubric is Processing, changes leave the finished flag alone. Otherwise any
            // change resets a finished rubric to unfinished.
            if (!ParentRubrik.Processing)
            {
                var Finished = ParentRubrik.RubrikFinishedFlag;
                if (Finished)
                {
                    ParentRubrik.RubrikFinishedFlag = !Finished;
                }
            }
        }

        public bool ShowInfo { get { return !string.IsNullOrEmpty(KriterienKatalogModel.AuslegungsBeschreibung); } }
        public string Info { get { return KriterienKatalogModel.AuslegungsBeschreibung; } }

        public string Number
        {
            get
            {
                // Kennzahl is zero-padded to three digits, so 7 gives "007.". Longer values are
                // kept whole.
                return KriteriumModel.Kennzahl.ToString().PadLeft(3, '0') + ".";
            }
        }
        public string Title
        {
            get
            {
                return (KriteriumModel.Bezeichnung);
            }
        }

        public string Points
        {
            get
            {
                // Catalog points take precedence over the criterion's Soll value. "#0.0" renders 5
                // as "5.0".
                if(KriterienKatalogModel.Punkte != null)
                {
                    return KriterienKatalogModel.Punkte?.ToString("#0.0") ?? "";
                }
                // Returns an empty string when neither value is set.
                return KriteriumModel.Soll?.ToString("#0.0") ?? "";
            }
        }

        bool edit;

        public bool Edit { get { return edit; } set { this.SetzeEigenschaft(ref edit, value, nameof(Edit)); } }
        bool editMaengelSwitch;

        public bool EditMaengelSwitch
        {
            get
            {
                // Returns false whenever the criterion is not editable. Otherwise it follows
                // PrufFlag.
                return (!Edit) ? Edit : PrufFlag;

            }
            set { this.SetzeEigenschaft(ref editMaengelSwitch, value, nameof(EditMaengelSwitch)); }
        }

        #region Note-Bereich

        public void NoteChanged()
        {
            Changed?.Invoke(this, new EventArgs());
        }

        private NoteState _noteState;
        public void NoteStateChanged()
        {
            // _noteState is read before the NoteState getter recomputes it, so this compares the
            // previous state with the current one and notifies only on a difference.
            if (_noteState != NoteState)
            {
                OnPropertyChanged(nameof(NoteState));
            }
        }
        public NoteState NoteState
        {
            get
            {
                // No text and no files gives NotSet. Text with an empty file list gives Set. Any
                // files give SetWFiles.
                if (String.IsNullOrWhiteSpace(Note?.Note) && Note?.NoteFilesList?.Count <= 0)
                {
                    _noteState = NoteState.NotSet;
                }
                else if (Note?.NoteFilesList?.Count <= 0)
                {
                    _noteState = NoteState.Set;
                }
                else
                {
                    _noteState = NoteState.SetWFiles;
                }

                return _noteState;
            }
        }

        /// <summary>
        /// The prompt is posted to the main thread, so this returns before the user answers.
        /// Deletion happens only on "yes" with a non-null file list.
        /// </summary>
        public static void CheckForNotes(KriteriumViewModel sender)
        {
            if (sender.NoteState != NoteState.NotSet)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(TranslationModule.Trans("LanroRen.Warning", "Warning"),
                        "\n" + TranslationModule.Trans("LanroRen.DeleteNotes?", "Es sind Notizen vorhanden. Sollen diese gelöscht werden?"),
                        TranslationModule.Trans("LanroRen.Yes", "Ja"), TranslationModule.Trans("LanroRen.No", "Nein")) && sender.Note.NoteFilesList != null)
                    {
                        // A copy is iterated because each Delete removes its item from
                        // NoteFilesList.
                        foreach (var item in sender.Note.NoteFilesList.ToList())
                        {
                            item.Delete();
                        }
                        // The note text is cleared, and the list is then emptied, in addition to
                        // the per-file removals.
                        sender.Note.Note = "";
                        sender.Note.NoteFilesList.Clear();
                    }
                });
            }
        }
        public KriteriumNoteViewModel Note { get; set; }
        #endregion
    }

    public class KriteriumNoteFilesViewModel : BasisViewModel
    {
        public delegate void KriteriumNoteFileChanged(KriteriumNoteFilesViewModel sender, EventArgs ea);

        public event KriteriumNoteFileChanged Changed;
        public LanroRen.Models.KontrolleKriteriumNoteFileModel KontrolleKriteriumNoteFileModel { get; private set; }

        public KriteriumNoteViewModel ParentNote { get; private set; }

        /// <summary>
        /// Editability always follows the parent note.
        /// </summary>
        public bool Edit { get { return ParentNote.Edit; } }

        private string _file;
        public string File
        {
            get
            {
                // The getter returns the model's path converted by ToCorrectFilePathPicture. The
                // _file field only serves SetzeEigenschaft.
                return KontrolleKriteriumNoteFileModel.File.ToCorrectFilePathPicture();
            }
            set
            {
                this.SetzeEigenschaft(ref _file, value, nameof(File));
                // Changed fires only when the stored model path actually differs.
                if (KontrolleKriteriumNoteFileModel.File != value)
                {
                    KontrolleKriteriumNoteFileModel.File = value;
                    Changed?.Invoke(this, new EventArgs());
                }
            }
        }

        public KriteriumNoteFilesViewModel(KontrolleKriteriumNoteFileModel model, KriteriumNoteViewModel parent)
        {
            KontrolleKriteriumNoteFileModel = model;
            ParentNote = parent;

            // The command parameter is ignored, and nothing happens while the parent note is not
            // editable.
            RemoveCommand = new Command((o) =>
             {
                 if (ParentNote.Edit)
                     Delete();
             });
        }

        public void Delete()
        {
            // The file and database deletion run on an unawaited background task. The list removal
            // and notifications below happen immediately on the calling thread.
            Task.Run(() =>
            {
                // The converted path from the File getter is passed, not the raw model value.
                DependencyService.Get<IDateiHelfer>().DateiLoeschen(File);
                new Datenbank<KontrolleKriteriumNoteFileModel>().Loeschen(KontrolleKriteriumNoteFileModel.ID);
            });
            ParentNote.NoteFilesList.Remove(this);
            // The criterion refreshes its note state first. NoteChanged then raises Changed, which
            // can reset the rubric's finished flag.
            ParentNote.ParentKriterium?.NoteStateChanged();
            ParentNote.ParentKriterium?.NoteChanged();
        }

        public Command RemoveCommand { get; private set; }
    }
}
