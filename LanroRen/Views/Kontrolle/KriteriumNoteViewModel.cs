/*
 * View model for the note of one criterion: its text, held in a KontrolleKriteriumModel, and its
 * photo files. It is built either from a parent KriteriumViewModel, sharing the parent's model and
 * edit state, or standalone from a database ID. In the standalone case it loads the criterion, its
 * Rubrik and its Kontrolle to decide editability, plus any existing note files. Setting Note
 * updates the model and notifies bindings, the parent and both events. FotoHinzufuegen captures a
 * camera photo, stores it as a file and a database row, and adds it to NoteFilesList.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.Utilites;
using LanroRen.Utilites.Media;
using LanroRen.Utilites.Translation;
using LanroRen.ViewModels;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace LanroRen.Views.Kontrolle
{
    /// <summary>
    ///     Notiz (Text und Fotos) eines Kriteriums.
    /// </summary>
    public class KriteriumNoteViewModel : BasisViewModel
    {
        public delegate void KriteriumNoteChanged(KriteriumNoteViewModel sender, EventArgs ea);

        public delegate void NoteTextChanged(TextChangedEventArgs ea, KontrolleKriteriumModel model);

        public event KriteriumNoteChanged Changed;

        public event NoteTextChanged NoteChanged;

        public KriteriumViewModel ParentKriterium { get; private set; }

        public KontrolleKriteriumModel KontrolleKriteriumModel { get; private set; }

        public ObservableCollection<KriteriumNoteFilesViewModel> NoteFilesList { get; private set; } = new ObservableCollection<KriteriumNoteFilesViewModel>();

        private readonly bool edit;

        public bool Edit
        {
            // With a parent, the parent's Edit decides; the edit field is read only when there is
            // no parent.
            get { return ParentKriterium?.Edit ?? edit; }
        }

        public KriteriumNoteViewModel(KriteriumViewModel parent)
        {
            ParentKriterium = parent;
            KontrolleKriteriumModel = parent.KontrolleKriteriumModel;
        }

        public KriteriumNoteViewModel(int kontrolleKriteriumId)
        {
            KontrolleKriteriumModel = new Datenbank<KontrolleKriteriumModel>().Laden(kontrolleKriteriumId);
            var rubrik = new Datenbank<KontrolleRubrikModel>().Laden(KontrolleKriteriumModel.KontrolleRubrikID);
            // Editable only when the Kontrolle exists and is not Uebertragen; a missing Kontrolle
            // gives null, then true via ??, and so read-only.
            edit = !(new Datenbank<KontrolleModel>().Laden(rubrik.KontrolleID)?.Uebertragen ?? true);
            foreach (var file in new Datenbank<KontrolleKriteriumNoteFileModel>().Laden(f => f.KontrolleKriteriumID == kontrolleKriteriumId))
            {
                NoteFilesList.Add(new KriteriumNoteFilesViewModel(file, this));
            }
        }

        public string Note
        {
            get { return KontrolleKriteriumModel.Note; }
            set
            {
                var alt = KontrolleKriteriumModel.Note;
                // Unchanged text returns early, so no notifications fire.
                if (alt == value)
                {
                    return;
                }
                KontrolleKriteriumModel.Note = value;
                OnPropertyChanged(nameof(Note));
                // The model is updated first, then bindings, the parent, Changed, and finally
                // NoteChanged, which carries both the old and the new text.
                ParentKriterium?.NoteStateChanged();
                Changed?.Invoke(this, EventArgs.Empty);
                NoteChanged?.Invoke(new TextChangedEventArgs(alt, value), KontrolleKriteriumModel);
            }
        }

        /// <summary>
        ///     Nimmt ein Foto mit der Kamera auf und hängt es an die Notiz an.
        /// </summary>
        public async Task FotoHinzufuegen()
        {
            // Read-only notes ignore the call without any message.
            if (!Edit)
            {
                return;
            }
            try
            {
                // The media implementation comes from DependencyService and is initialized before
                // its availability flags are checked.
                var media = DependencyService.Get<IMediaImplementation>()?.GetImplementation();
                if (media != null)
                {
                    await media.Initialize();
                }
                if (media == null || !media.IsCameraAvailable || !media.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert(TranslationModule.Trans("LanroRen.Warning", "Warning"),
                        TranslationModule.Trans("LanroRen.KeineKamera", "Keine Kamera verfügbar."), TranslationModule.Trans("LanroRen.OK", "OK"));
                    return;
                }

                // The file name is the criterion ID followed by 17 timestamp digits down to
                // milliseconds, e.g. ID 42 gives "42_" plus those digits plus ".jpg".
                var name = string.Format("{0}_{1:yyyyMMddHHmmssfff}.jpg", KontrolleKriteriumModel.ID, DateTime.Now);
                // Quality and size are read from Application.Current.Properties when stored there,
                // otherwise 70 and 100 (percent of full size).
                var foto = await media.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Name = name,
                    CompressionQuality = Einstellung("compressionQuallity", 70),
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = Einstellung("photoSize", 100)
                });
                // A null result, such as from a cancelled capture, saves nothing.
                if (foto == null)
                {
                    return;
                }

                string pfad;
                using (var stream = foto.GetStream())
                {
                    // The photo stream is written through ISaveAndLoad under the same name, and
                    // the returned path is the value recorded in the model.
                    pfad = DependencyService.Get<ISaveAndLoad>().SaveAndReplaceStream(name, stream);
                }
                foto.Dispose();

                var model = new KontrolleKriteriumNoteFileModel { File = pfad, KontrolleKriteriumID = KontrolleKriteriumModel.ID };
                // The file is persisted before it is shown; the parent is then told that both the
                // note state and the note content changed.
                new Datenbank<KontrolleKriteriumNoteFileModel>().Hinzufuegen(model);
                NoteFilesList.Add(new KriteriumNoteFilesViewModel(model, this));
                ParentKriterium?.NoteStateChanged();
                ParentKriterium?.NoteChanged();
            }
            catch (Exception ex)
            {
                // Any failure, including camera or storage errors, ends in the shared error
                // display instead of propagating to the caller.
                Helpers.ExceptionHelper.DisplayErrorMessage(ex);
            }
        }

        private static int Einstellung(string schluessel, int standard)
        {
            object wert;
            if (Application.Current.Properties.TryGetValue(schluessel, out wert))
            {
                // Stored numbers and numeric strings both convert; a non-numeric value throws, and
                // inside FotoHinzufuegen that reaches its catch.
                return Convert.ToInt32(wert);
            }
            return standard;
        }
    }
}
