/*
 * Backs the page that edits one control record (Kontrolle): it keeps pick-lists, selections and
 * text fields in step with that record, and most setters copy their value into Kontrolle and write
 * it through dbKontrolle. The selections form a chain: choosing an Auftraggeber loads the
 * Baustellenart, Verrechnungsposition, Kontrollart and contact lists, and choosing a Baustellenart
 * loads the Firma list. A change higher in the chain resets the lower selections, and a list with
 * exactly one entry is picked automatically. The constructor either creates and stores a new
 * Kontrolle or loads an existing one through LoadKontrolle; while IsLoading is true, resets and
 * some database writes are skipped. Commands open selection, map and summary pages, and a
 * MessagingCenter subscription edits InterneBemerkung.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.Utilites;
using LanroRen.Views.Auswahl;
using LanroRen.Views.CustomRenders;
using LanroRen.Models.Interfaces;
using LanroRen.Utilites.Translation;
using LanroRen.ViewModels;
using LanroRen.Views.Maps;
using LanroRen.Views.Zusammenfassung;

namespace LanroRen.Views.BaustellenkontrolleDetails
{
    /// <summary>
    /// Exposes Kontrolle and its selections for binding, and implements ISaveableViewModel through
    /// SaveEvent.
    /// </summary>
    public class BaustellenDetailsViewModels : BasisViewModel, ISaveableViewModel
    {
        private string ansprechpartnerAuftraggeberAuswahlItem;
        private string kontrolleStatus;
        /// <summary>
        /// Backing fields of the selection properties; each change handler compares the incoming
        /// value with these by reference to decide whether anything changed.
        /// </summary>
        private IModelAuswahl auftraggeberAuswahlItem, baustellenartAuswahlItem, firmaAuswahlItem, kontrollartenAuswahlItem, verrechnungspositionAuswahlItem;
        private IEnumerable<IModelAuswahl> ansprechpartnerAuftraggeberAuswahlItems;
        /// <summary>
        /// Backing fields of the text properties; the setters compare the new text with these to
        /// decide whether to write Kontrolle.
        /// </summary>
        private string auftragsnummerAuswahl, arbeitsverantwortlicherAuswahl, baumassnahmenAuswahl, ortAuswahl, pLZAuswahl, straßeAuswahl;
        private DateTime datum;
        /// <summary>
        /// The database handles are created in the constructor before any selection setter runs,
        /// because those setters write through dbKontrolle and dbKontrolleAnsprechpartner.
        /// </summary>
        private Datenbank<KontrolleModel> dbKontrolle;
        private Datenbank<FirmaBaustellenArtModel> dbFirmaBaustellenArt;
        private Datenbank<FirmaModel> dbFirma;
        private Datenbank<BaustellenArtModel> dbBaustellenArt;
        private Datenbank<VerrechnungsPositionModel> dbVerrechnungsPosition;
        private Datenbank<KontrollArtModel> dbKontrollArt;
        private Datenbank<AnsprechpartnerModel> dbAnsprechpartner;
        private Datenbank<AuftraggeberModel> dbAuftraggeber;
        private Datenbank<KontrolleAnsprechpartnerModel> dbKontrolleAnsprechpartner;
        /// <summary>
        /// Link rows between this Kontrolle and its contacts, as last assigned through
        /// KontrolleAnsprechpartner.
        /// </summary>
        private IEnumerable<KontrolleAnsprechpartnerModel> kontrolleAnsprechpartner;
        private IEnumerable<AuftraggeberModel> auftraggeberListe;
        private IEnumerable<BaustellenArtModel> baustellenartListe;
        private IEnumerable<FirmaModel> firmaListe;
        private IEnumerable<AnsprechpartnerModel> ansprechpartnerAuftraggeberListe;
        private IEnumerable<KontrollArtModel> kontrollartListe;
        private IEnumerable<VerrechnungsPositionModel> verrechnungspositionListe;
        /// <summary>
        /// Flags that gate later steps: IstFirmaAusgewaehlt gates the address command, and
        /// IstBaustellenartAusgewaehlt gates the Auftraggeber confirmation dialog and the automatic
        /// picks in the Firma handler.
        /// </summary>
        private bool istAuftraggeberAusgewaehlt, istBaustellenartAusgewaehlt, istFirmaAusgewaehlt;
        /// <summary>
        /// Filled only by SetClientFieldLabels and exposed read-only through ClientFieldLabels.
        /// </summary>
        private IEnumerable<ClientFieldLabelModel> _clientFieldLabels;
        private bool edit;
        private bool canOpenDetails;
        /// <summary>
        /// Stored by the constructor and read by AnsprechpartnerAuftraggeberAuswahlItems to decide
        /// whether existing link rows must be deleted first.
        /// </summary>
        private bool istNeu;

        public bool Edit
        {
            get { return edit; }
            set { SetzeEigenschaft(ref edit, value); }
        }

        public bool CanOpenDetails
        {
            get { return canOpenDetails; }
            set { SetzeEigenschaft(ref canOpenDetails, value); }
        }

        /// <summary>
        /// Has no backing field and reads and writes Kontrolle directly, so Kontrolle must already
        /// be set before it is used.
        /// </summary>
        public string InterneBemerkung
        {
            get { return Kontrolle.InterneBemerkung; }
            set
            {
                Kontrolle.InterneBemerkung = value;
                OnPropertyChanged(nameof(InterneBemerkung));
            }
        }

        public string KontrolleStatus
        {
            get { return kontrolleStatus; }
            set
            {
                kontrolleStatus = value;
                // An empty property name tells bound views that all properties of this object may
                // have changed.
                OnPropertyChanged("");
            }
        }

        /// <summary>
        /// Each assignment below goes through its own setter, so every non-blank value that differs
        /// from the previous one writes Kontrolle separately, which can mean up to three writes for
        /// one address.
        /// </summary>
        public void SetAddress(Utilites.ReverseGeocode.Addresse a)
        {
           
            OrtAuswahl = a.Ort;
            PLZAuswahl = a.PLZ;

            StrasseAuswahl = a.Anschrift1;
           
        }

        public BaustellenDetailsViewModels(bool istNeu=true, KontrolleModel kontrolle = null)
        {
            // Stored first, because the AnsprechpartnerAuftraggeberAuswahlItems setter, which runs
            // later in this constructor, reads istNeu.
            this.istNeu = istNeu;
            //Eintragung in die neuste Datenbak erstellen
            dbKontrolle = new Datenbank<KontrolleModel>();
            dbFirmaBaustellenArt = new Datenbank<FirmaBaustellenArtModel>();
            dbFirma = new Datenbank<FirmaModel>();
            dbBaustellenArt = new Datenbank<BaustellenArtModel>();
            dbKontrollArt = new Datenbank<KontrollArtModel>();
            dbVerrechnungsPosition = new Datenbank<VerrechnungsPositionModel>();
            dbAnsprechpartner = new Datenbank<AnsprechpartnerModel>();
            dbAuftraggeber = new Datenbank<AuftraggeberModel>();
            dbKontrolleAnsprechpartner = new Datenbank<KontrolleAnsprechpartnerModel>(); 
        
            // For a new record, Kontrolle is created and stored before any selection setter runs,
            // so later writes and link rows that use Kontrolle.ID refer to a record that is
            // already stored.
            if (istNeu)
            {
                // Neue Erstellung für Vorbereitung!
                 Kontrolle = new KontrolleModel();
                //Hinzufügen in die DB kontrolle als neu erstellen
                kontrolle = Kontrolle;
                dbKontrolle.Hinzufuegen(Kontrolle, false);
                // Datum starts at DateTime.MinValue, so assigning the current time always counts
                // as a change and writes Kontrolle once more.
                Kontrolle.KontrolleDatum = DateTime.Now;
                Datum = Kontrolle.KontrolleDatum;
                //Erstellung begonnen im neue Kontrolle temperarrisch in der Datenbank

                var mitarbeiter = new Datenbank<MitarbeiterModel>().Laden(false).First();
                // The first loaded Mitarbeiter supplies a default Auftraggeber. AuftraggeberID is
                // nullable, so null also passes the != 0 test, and only the inner null check keeps
                // .Value from being read on null. First throws if no Mitarbeiter row is loaded.
                if (mitarbeiter.AuftraggeberID != 0)
                {
                    AuftraggeberModel standardAuftraggeber = null;
                    if (mitarbeiter.AuftraggeberID != null)
                    {
                        standardAuftraggeber = dbAuftraggeber.Laden(mitarbeiter.AuftraggeberID.Value);
                    }
                    if (standardAuftraggeber != null)
                    {
                        // Runs HandleAuftraggeberAuswahlItemChanged, which loads the dependent
                        // lists and, because IsLoading is false here, calls ResetInputs, which
                        // also resets Datum.
                        AuftraggeberAuswahlItem = standardAuftraggeber;
                    }
                }

                // Empty placeholder models keep every selection non-null; their blank Bezeichnung
                // makes the handlers skip loading lists. HandleBaustellenartAuswahlItemChanged
                // reads value.Bezeichnung without a null check, so a non-null placeholder is
                // required there.
                BaustellenartAuswahlItem = new BaustellenArtModel();
                FirmaAuswahlItem = new FirmaModel();
                // An empty list takes the setter's else branch, which deletes any link rows for
                // this Kontrolle and sets Kontrolle.KontrolleAnsprechpartner to null.
                AnsprechpartnerAuftraggeberAuswahlItems = new List<AnsprechpartnerModel>();
                AnsprechpartnerAuftraggeberAuswahlItem = string.Empty;
                KontrollartenAuswahlItem = new KontrollArtModel();
                VerrechnungspositionAuswahlItem = new VerrechnungsPositionModel();
            }
            else
            {
                //Lade Existierende Kontrolle
                LoadKontrolle(kontrolle);
                

            }
            // In the new-record branch the parameter was pointed at the newly created Kontrolle,
            // so both branches load labels for the current record's Auftraggeber.
            SetClientFieldLabels(kontrolle);
            AddresseAuswaehlenCommand = new Command<object>(sender =>
            {
                // The map page is opened only after a Firma has been chosen.
                if (!IstFirmaAusgewaehlt) {
                    return;
                }

                // Looks up the client-specific label for the street field; IsClientLabelActive
                // then checks whether that label is switched on for this Auftraggeber.
                var clientLabelConverter = new FieldLabelConverter();
                var clientLabelStrasse =
                    (string) clientLabelConverter.Convert(ClientFieldLabels, typeof(string), "Strasse",
                        System.Globalization.CultureInfo.CurrentUICulture);

                // On UWP the map is pushed as a modal page wrapped in its own NavigationPage; on
                // other platforms it is pushed onto the current navigation stack. Both receive
                // this view model and the current Auftraggeber ID.
                if (Device.RuntimePlatform == "UWP")
                {
                    Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new MapsView(IsClientLabelActive(clientLabelStrasse), clientLabelStrasse, AuftraggeberAuswahlItem.ID, this)));
                }
                else
                {
                    Application.Current.MainPage.Navigation.PushAsync(new MapsView(IsClientLabelActive(clientLabelStrasse), clientLabelStrasse, AuftraggeberAuswahlItem.ID, this));
                }                
            });
            ZusammenfassungCommand = new Command(() =>
            {
                // A transferred Kontrolle opens the summary only if it carries a QS signature
                // image; otherwise an alert is shown.
                if (IsZusammenfassungAvailable)
                {
                    Application.Current.MainPage.Navigation.PushAsync(
                        new ZusammenfassungView(Kontrolle), true);
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Zusammenfassung", "Zusammenfassung"),
                        "Diese Funktion ist bei übertragenen Kontrollen nicht verfügbar.", TranslationModule.Trans("LanroRen.OK", "LanroRen.OK"));
                }
            });
            
            AuswahlWarnungAuftraggeberCommand = new Command(
            async sender =>
            {
                // No confirmation is needed when no Baustellenart is chosen yet or the cell is
                // still empty. The true flag makes auswahl send ReorderAfterChangingAuftraggeber
                // after a pick.
                if (!IstBaustellenartAusgewaehlt || string.IsNullOrWhiteSpace(((CustomAuswahlCell)sender).Auswahl))
                {
                    auswahl(sender, true);
                }
                else
                {
                    var result = await Application.Current.MainPage.DisplayAlert(
                        TranslationModule.GetInstance().Translate("LanroRen.Möchten Sie alles zurücksetzten", "Möchten Sie alles zurücksetzen?"),
                        TranslationModule.GetInstance().Translate("LanroRen.Wenn Sie einen neuen Auftraggeber auswählen wird alles zurückgesetzt!", "Wenn Sie einen neuen Auftraggeber auswählen wird alles zurückgesetzt!"),
                        TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"),
                        TranslationModule.GetInstance().Translate("LanroRen.No", "Nein"));
                    if (result)
                    {
                        // After the user confirms, the stored Rubriken and Kriterien are deleted
                        // before the new selection page opens.
                        ResetKriterien(sender);
                        auswahl(sender, true);
                    }
                }
                
            });

            AuswahlWarnungBaustellenartCommand = new Command(
            async sender =>
            {
                
                // An empty Baustellenart cell opens the selection directly. Otherwise the existing
                // Prüfkriterien would be lost, so the user is asked first.
                if (string.IsNullOrWhiteSpace(((CustomAuswahlCell) sender).Auswahl))
                {
                    auswahl(sender, false);
                }
                else

                {
                    var result = await Application.Current.MainPage.DisplayAlert(
                        TranslationModule.GetInstance().Translate("LanroRen.Möchten Sie alles zurücksetzten", "Möchten Sie alles zurücksetzen?"),
                        TranslationModule.GetInstance().Translate("LanroRen.WarningResetBaustellenart", "Wenn Sie eine neue Baustellenart auswählen, werden alle Prüfkriterien zurückgesetzt!"),
                        TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"),
                        TranslationModule.GetInstance().Translate("LanroRen.No", "Nein"));
                    if (result)
                    {
                       
                        ResetKriterien(sender);
                        auswahl(sender);
                    }
                }

            });

            AuswahlCommand = new Command(
                sender =>
                {
                    auswahl(sender);
                });

            // Enabled by default and switched off again below for transferred records.
            IstAuftraggeberAusgewaehlt = true;
            AuftraggeberListe = new Datenbank<AuftraggeberModel>().Laden(false).ToList();
            Edit = true;
            
            // A transferred Kontrolle becomes read-only: editing and all three selection steps are
            // disabled, while CanOpenDetails still allows viewing the details.
            if (kontrolle != null && kontrolle.Uebertragen)
            {
                Edit = false;
                //Disable controls if kontrolle was already transfered
                IstAuftraggeberAusgewaehlt = false;
                IstBaustellenartAusgewaehlt = false;
                IstFirmaAusgewaehlt = false;
                CanOpenDetails = true;
            }
            

            // Keeps a fixed translated sentence in InterneBemerkung in step with the AV's
            // agreement reported from the summary page.
            MessagingCenter.Subscribe<ZusammenfassungViewModel, bool>(this, "EinverstaendnissAV", (ZusammenfassungViewModel sender, bool istEinverstanden) =>
            {
                var satzNichtEinverstanden = TranslationModule.Trans("LanroRen.KontrolleNichtEinverstanden", "Der AV ist mit dem Ergebnis der Kontrolle nicht einverstanden");

                // Normalising null to empty lets Replace and Contains below run without a null
                // check.
                if (InterneBemerkung == null)
                {
                    InterneBemerkung = string.Empty;
                }

                if (istEinverstanden)
                        {
                    // On agreement, every occurrence of the sentence is removed and the rest of
                    // the note is kept.
                    InterneBemerkung = InterneBemerkung.Replace(satzNichtEinverstanden, "");
                    return;
                        }
                        // The sentence is never added twice.
                        if (InterneBemerkung.Contains(satzNichtEinverstanden))
                        {
                            return;
                        }

                        if (string.IsNullOrWhiteSpace(InterneBemerkung))
                        {
                    InterneBemerkung = satzNichtEinverstanden;
                        }
                        else
                        {
                    // For example, the note "Mangel A" becomes "Mangel A" followed by a newline
                    // and the sentence, while a blank note is replaced by the sentence alone.
                    InterneBemerkung += $"\n{satzNichtEinverstanden}";
                        }
            });
        }

        private void ResetKriterien(object sender)
        {
            // Fills Kontrolle.KontrollRubricken, which the loop below walks.
            KontrolleTransferHelper.LadeKontrollRubriken(Kontrolle);
            foreach (var rubrik in Kontrolle.KontrollRubricken)
            {
                    // For each Rubrik, its Kriterien are selected by KontrolleRubrikID and deleted
                    // by their IDs before the Rubrik row itself is deleted.
                    var results = new Datenbank<KontrolleKriteriumModel>().Query<KontrolleKriteriumModel>("select * from KontrolleKriteriumModel where KontrolleRubrikID=? ", rubrik.ID);
                    new Datenbank<KontrolleKriteriumModel>().Loeschen(from x in results
                                                                     select (object)(x.ID));

                    new Datenbank<KontrolleRubrikModel>().Loeschen(rubrik.ID);

            }

            // Clears the in-memory list so that Kontrolle no longer holds the Rubriken that were
            // just deleted.
            Kontrolle.KontrollRubricken = null;
        }

        /// <summary>
        /// Get values form database to the Kontrolle and to String for the UI
        /// </summary>
        /// <param name="kontrolle"></param>
        private void LoadKontrolle(KontrolleModel kontrolle)
        {
            // IsLoading suppresses ResetInputs, the Baustellenart write and the link-row changes.
            // Setters that check only for a change still write Kontrolle, for example the Firma
            // setter whenever the reference changes.
            IsLoading = true;
            Kontrolle = kontrolle;
            
            // Maps each stored link row to its contact from all contacts. First throws if a
            // referenced contact no longer exists.
            if (kontrolle.KontrolleAnsprechpartner != null)
            {
                KontrolleAnsprechpartner = kontrolle.KontrolleAnsprechpartner;
                var ansprechpartner = new List<IModelAuswahl>();
                AnsprechpartnerAuftraggeberListe = dbAnsprechpartner.Laden(false);
                foreach (var item in KontrolleAnsprechpartner)
                {
                    ansprechpartner.Add(AnsprechpartnerAuftraggeberListe.Where(x => x.ID == item.AnsprechpartnerID).First());
                }
                AnsprechpartnerAuftraggeberAuswahlItems = ansprechpartner;
            }
            else
            {
                KontrolleAnsprechpartner = new List<KontrolleAnsprechpartnerModel>();
            }

            // Each selection is resolved in the same order: the navigation property already on the
            // record, then a lookup by ID, then an empty placeholder.
            if (kontrolle.Auftraggeber != null)
            {
                AuftraggeberAuswahlItem = kontrolle.Auftraggeber;
            }
            else if (kontrolle.AuftraggeberID != 0)
            {
                var query = "SELECT * FROM AuftraggeberModel where ID=?";
                kontrolle.Auftraggeber =
                    dbAuftraggeber.Query<AuftraggeberModel>(query, kontrolle.AuftraggeberID).FirstOrDefault();
                // The ?? fallback keeps the selection non-null when the stored ID no longer
                // matches a row.
                AuftraggeberAuswahlItem = kontrolle.Auftraggeber ?? new AuftraggeberModel();
            }
            else
            {
                AuftraggeberAuswahlItem = new AuftraggeberModel();
            }

            if (kontrolle.BaustellenArt != null)
            {
                BaustellenartAuswahlItem = kontrolle.BaustellenArt;
            }
            else if (kontrolle.BaustellenArtID != 0)
            {
                kontrolle.BaustellenArt = new Datenbank<BaustellenArtModel>().Laden(kontrolle.BaustellenArtID,false);
                BaustellenartAuswahlItem = kontrolle.BaustellenArt ?? new BaustellenArtModel();
            }
            else
            {
                BaustellenartAuswahlItem = new BaustellenArtModel();
            }

            // A Firma object counts only if it carries a real ID; otherwise it is loaded by
            // FirmaID.
            if (kontrolle.Firma != null && kontrolle.Firma.ID != 0)
            {
                FirmaAuswahlItem = kontrolle.Firma;
            }
            else if (kontrolle.FirmaID != 0)
            {
                kontrolle.Firma = new Datenbank<FirmaModel>().Laden(kontrolle.FirmaID, false);
                FirmaAuswahlItem = kontrolle.Firma ?? new FirmaModel();

            }
            else
            {
                FirmaAuswahlItem = new FirmaModel();
            }

            if (kontrolle.KontrollArt != null)
            {
                KontrollartenAuswahlItem = kontrolle.KontrollArt;
            }
            else if (kontrolle.KontrollArtID != 0 && kontrolle.KontrollArtID != null)
            {
                KontrollartenAuswahlItem = new Datenbank<KontrollArtModel>().Laden(Convert.ToInt32(kontrolle.KontrollArtID), false);
            }
            else
            {
                KontrollartenAuswahlItem = new KontrollArtModel();
            }

            if (kontrolle.VerrechnungsPosition != null)
            {
                VerrechnungspositionAuswahlItem = kontrolle.VerrechnungsPosition;
            }
            else if (kontrolle.VerrechnungsPositionID != null)
            {
                VerrechnungspositionAuswahlItem = new Datenbank<VerrechnungsPositionModel>().Laden(Convert.ToInt32(kontrolle.VerrechnungsPositionID), false);
            }
            else
            {
                VerrechnungspositionAuswahlItem = new VerrechnungsPositionModel();
            }

            // Blank text becomes "". Through these setters a load never writes Kontrolle for the
            // first three fields, because their old values are blank, but Ort, PLZ and Straße do
            // write when the new value is non-blank and changed.
            if (!string.IsNullOrWhiteSpace(kontrolle.AuftragsNummer))
            {
                AuftragsnummerAuswahl = kontrolle.AuftragsNummer;
            }
            else
            {
                AuftragsnummerAuswahl = "";
            }
            if (!string.IsNullOrWhiteSpace(kontrolle.Arbeitsverantwortlicher))
            {
                ArbeitsverantwortlicherAuswahl = kontrolle.Arbeitsverantwortlicher;
            }
            else
            {
                ArbeitsverantwortlicherAuswahl = "";
            }
            if (!string.IsNullOrWhiteSpace(kontrolle.Baumassnahme))
            {
                BaumassnahmenAuswahl = kontrolle.Baumassnahme;
            }
            else
            {
                BaumassnahmenAuswahl = "";
            }
            if (!string.IsNullOrWhiteSpace(kontrolle.OrtName))
            {
                OrtAuswahl = kontrolle.OrtName;
            }
            else
            {
                OrtAuswahl = "";
            }
            if (!string.IsNullOrWhiteSpace(kontrolle.OrtPlz))
            {
                PLZAuswahl = kontrolle.OrtPlz;
            }
            else
            {
                PLZAuswahl = "";
            }
            if (!string.IsNullOrWhiteSpace(kontrolle.Strasse))
            {
                StrasseAuswahl = kontrolle.Strasse;
            }
            else
            {
                StrasseAuswahl = "";
            }
           
            Datum = kontrolle.KontrolleDatum;

            // Assigning the field again through its setter copies it back into
            // Kontrolle.KontrolleAnsprechpartner. The AnsprechpartnerAuftraggeberAuswahlItems
            // setter sets that property to null when it receives an empty list.
            KontrolleAnsprechpartner = kontrolleAnsprechpartner;
            if (KontrolleAnsprechpartner != null)
            {
                // The contacts are resolved a second time, one dbAnsprechpartner.Laden per link
                // row, and the resulting ObservableCollection replaces the list built earlier.
                var ansprechpartnerModels = new ObservableCollection<AnsprechpartnerModel>();
                foreach (var kap in KontrolleAnsprechpartner)
                {
                    ansprechpartnerModels.Add(dbAnsprechpartner.Laden(kap.AnsprechpartnerID, false));
                }
                AnsprechpartnerAuftraggeberAuswahlItems = ansprechpartnerModels;
            }


            // Ensures the agreement handler and the bindings see an empty note instead of null.
            if (Kontrolle.InterneBemerkung == null)
            {
                Kontrolle.InterneBemerkung = string.Empty;
            }
            
            IsLoading = false;
        }

        /// <summary>
        /// Remove Message Center
        /// </summary>
        ~BaustellenDetailsViewModels()
        {
            // Runs only when the garbage collector finalizes the instance, so the subscription
            // stays registered until then.
            MessagingCenter.Unsubscribe<ZusammenfassungViewModel, bool>(this, "EinverstaendnissAV");
        }
        
        
        /// <summary>
        /// Loads the labels whose ClientID equals the record's AuftraggeberID and raises the change
        /// notification by hand, because ClientFieldLabels has no working setter.
        /// </summary>
        private void SetClientFieldLabels(KontrolleModel kontrolle)
        {
            _clientFieldLabels = new Datenbank<ClientFieldLabelModel>().Laden(p => p.ClientID == kontrolle.AuftraggeberID, true).ToList();
            OnPropertyChanged("ClientFieldLabels");
        }

        private void auswahl(object sender, bool isAuftraggeber = false)
        {
            // The explicit cast throws for any sender that is not a CustomAuswahlCell. A null
            // sender casts to null and returns at the check below, as does a disabled cell.
            var clickedCell = (CustomAuswahlCell) sender;

            if (clickedCell == null || clickedCell.IsEnabled == false){
                return;
            }

            AuswahlView auswahlView;
            var liste = clickedCell.Liste;
            var selected = clickedCell.AusgewaehltesItem;
            // Multi-select cells pass the current list of chosen items; single-select cells pass
            // only the chosen item.
            if (clickedCell.HatMehrfachAuswahl)
            {
                var ausgewaehlteItems = clickedCell.AusgewaehlteItems;
                auswahlView = new AuswahlView(
                    liste != null ? liste.ToList() : null,
                    ausgewaehlteItems != null ? ausgewaehlteItems.ToList() : null, clickedCell.Text);
                (auswahlView.BindingContext as AuswahlViewModel).SelectedEvent += (s, eventArgs) =>
                {
                    // The chosen items are copied back into the cell once the selection page
                    // raises SelectedEvent.
                    clickedCell.AusgewaehlteItems = (s as AuswahlViewModel).AusgewaehlteItems;
                    UwpResizeHelper();
                };
                UwpResizeHelper();
                  
            }
            else
            {
                auswahlView = new AuswahlView(
                    liste != null ? liste.ToList() : null,
                    selected, clickedCell.Text);
                (auswahlView.BindingContext as AuswahlViewModel).SelectedEvent += (s, eventArgs) =>
                    {
                        clickedCell.AusgewaehltesItem = (s as AuswahlViewModel).AusgewaehltesItem;
                        if (isAuftraggeber)
                        {
                            // Only an Auftraggeber pick broadcasts
                            // ReorderAfterChangingAuftraggeber.
                            MessagingCenter.Send<BaustellenDetailsViewModels>(this, "ReorderAfterChangingAuftraggeber");
                        }
                        UwpResizeHelper();
                    };
                // The window is resized before the page is pushed and again after each selection.
                UwpResizeHelper();
            }
                
            // Navigation must be assigned from outside before a cell is tapped, because it is used
            // here without a check.
            Navigation.PushAsync(auswahlView);
        }

        public INavigation Navigation { get; set; }

        public KontrolleModel Kontrolle
        {
            get { return _kontrolle; }
            set
            {
                SetzeEigenschaft(ref _kontrolle, value);
            }
        }

        private KontrolleModel _kontrolle;

        #region AuftraggeberAuswahl

        /// <summary>
        /// All logic is in HandleAuftraggeberAuswahlItemChanged, which stores the value only at its
        /// end.
        /// </summary>
        public IModelAuswahl AuftraggeberAuswahlItem
        {
            get { return auftraggeberAuswahlItem; }
            set
            {
                HandleAuftraggeberAuswahlItemChanged(value);
            }
        }

        private void HandleAuftraggeberAuswahlItemChanged(IModelAuswahl value)
        {
            // Lists are reloaded only for a named item that is a different reference from the
            // current one; a blank placeholder skips this step.
            if (!string.IsNullOrWhiteSpace(value?.Bezeichnung) && value!=auftraggeberAuswahlItem) {
                    BaustellenartListe = LadeBaustellenArtListe(value);
                    VerrechnungspositionListe = LadeVerrechnungspositionListe(value);
                    KontrollartListe = LadeKontrollArtListe(value);
                    AnsprechpartnerAuftraggeberListe = LadeAnsprechpartnerListe(value);

                if (!IsLoading) { ResetInputs<AuftraggeberModel>(); }
                }
                // A null selection stores ID 0.
                Kontrolle.AuftraggeberID = value?.ID ?? 0;
                Kontrolle.Auftraggeber = value as AuftraggeberModel;
                SetClientFieldLabels(Kontrolle);
                // Writes only when a previous selection existed, the reference changed and the new
                // ID is non-zero. For example, the first assignment in the constructor finds the
                // field null and does not write here.
                if (auftraggeberAuswahlItem!=null && value!=auftraggeberAuswahlItem && value.ID!=0) {
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                }
                SetzeEigenschaft(ref auftraggeberAuswahlItem, value, nameof(AuftraggeberAuswahlItem));

                // A single Baustellenart is picked automatically, which in turn runs the
                // Baustellenart handler and may auto-pick a Firma.
                if (BaustellenartListe != null && BaustellenartListe.Count() == 1)
                {
                    BaustellenartAuswahlItem = BaustellenartListe.ToList()[0];
                }
        }

        /// <summary>
        /// Here value is the Baustellenart. The query returns active Firmen linked to both that
        /// Baustellenart and the current Auftraggeber. On an exception a message is shown and an
        /// empty list is returned.
        /// </summary>
        private IEnumerable<FirmaModel> LadeFirmaListe(IModelAuswahl value)
        {
            var firmas = new List<FirmaModel>();
            try
            {
                if (value != null && AuftraggeberAuswahlItem != null)
                {
                    firmas = dbFirma.Query<FirmaModel>(
                    "select f.* from FirmaModel f join FirmaBaustellenArtModel fba on fba.FirmaID=f.ID where fba.BaustellenArtID=? and fba.AuftraggeberID=? and fba.AktivFlag=1", value.ID,
                    AuftraggeberAuswahlItem.ID );
                }
            }
            catch (Exception ex)
            {
                Helpers.ExceptionHelper.DisplayErrorMessage(ex);
            }

            return firmas;
        }
        /// <summary>
        /// Contacts are filtered only by the Auftraggeber ID.
        /// </summary>
        private IEnumerable<AnsprechpartnerModel> LadeAnsprechpartnerListe(IModelAuswahl value)
        {
            return dbAnsprechpartner.Query<AnsprechpartnerModel>(
                    "select * from AnsprechpartnerModel where AuftraggeberID=?",
                    value.ID);
        }

        private IEnumerable<BaustellenArtModel> LadeBaustellenArtListe(IModelAuswahl value)
        {
            // DISTINCT removes duplicates when a Baustellenart is linked to several Firmen of the
            // same Auftraggeber.
            return dbBaustellenArt.Query<BaustellenArtModel>(
            "select distinct t.* from BaustellenArtModel t join FirmaBaustellenArtModel ft on ft.BaustellenArtID=t.ID where ft.AuftraggeberID=?", value.ID);
        }

        private List<VerrechnungsPositionModel> LadeVerrechnungspositionListe(IModelAuswahl value)
        {
            return dbVerrechnungsPosition.Query<VerrechnungsPositionModel>(
                    "select * from VerrechnungsPositionModel where AuftraggeberID=?", value.ID);
        }

        private IEnumerable<KontrollArtModel> LadeKontrollArtListe(IModelAuswahl value)
        {
            return dbKontrollArt.Query<KontrollArtModel>(
                    "select * from KontrollArtModel where AuftraggeberID=? ", value.ID);
        }

        #endregion

        #region BaustellenartAuswahl

        public IModelAuswahl BaustellenartAuswahlItem
        {
            get { return baustellenartAuswahlItem; }
            set
            {
                HandleBaustellenartAuswahlItemChanged(value);
            }
        }

        /// <summary>
        /// value must be non-null, because Bezeichnung is read without a null check.
        /// </summary>
        private void HandleBaustellenartAuswahlItemChanged(IModelAuswahl value)
        {
            if (!string.IsNullOrWhiteSpace(value.Bezeichnung) && value!=baustellenartAuswahlItem) {
                IstBaustellenartAusgewaehlt = true;
                FirmaListe = LadeFirmaListe(value);

                // Outside loading, a new Baustellenart clears the Firma by assigning a
                // placeholder.
                if (!IsLoading) { ResetInputs<BaustellenArtModel>(); }
                }
                Kontrolle.BaustellenArtID = value.ID;
                Kontrolle.BaustellenArt = value as BaustellenArtModel;
                SetzeEigenschaft(ref baustellenartAuswahlItem, value, nameof(BaustellenartAuswahlItem));
                
                if (!IsLoading)
                {
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                }

                // A placeholder with ID 0 clears the flag again, which blocks the automatic Firma
                // pick and the automatic picks in the Firma handler.
                if (Kontrolle.BaustellenArtID == 0 || Kontrolle.BaustellenArt == null)
                {
                    IstBaustellenartAusgewaehlt = false;
                }

                // A single Firma is picked automatically, which in turn runs the Firma handler and
                // its own automatic picks.
                if (IstBaustellenartAusgewaehlt && FirmaListe != null && FirmaListe.Count() == 1)
                {
                    FirmaAuswahlItem = FirmaListe.ToList()[0];
                }
        }

        #endregion

        #region FirmaAuswahl
        public IModelAuswahl FirmaAuswahlItem
        {
            get { return firmaAuswahlItem; }
            set
            {
                // The handler runs before the field is updated, so it compares against the
                // previous Firma.
                HandleFirmaAuswahlItemChanged(value);
                SetzeEigenschaft(ref firmaAuswahlItem, value);
            }
        }

        private void HandleFirmaAuswahlItemChanged(IModelAuswahl value)
        {
            // A Firma counts as chosen only with a name, a changed reference and a non-zero ID;
            // the details then become available.
            if (!string.IsNullOrWhiteSpace(value?.Bezeichnung) && value != firmaAuswahlItem && value.ID != 0)
            {
                IstFirmaAusgewaehlt = true;
                CanOpenDetails = true;

                if (!IsLoading) { ResetInputs<FirmaModel>(); }
            }
            Kontrolle.FirmaID = value?.ID ?? 0;
            if (value != null)
            {
                Kontrolle.Firma = value as FirmaModel;
            }
            else
            {
                Kontrolle.Firma = null;
            }
            
            if (Kontrolle.FirmaID == 0 || Kontrolle.Firma==null)
            {
                IstFirmaAusgewaehlt = false;
            }
            // Writes whenever the reference changes, during loading as well.
            if (value != firmaAuswahlItem)
            {
                dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
            }


            // With a Baustellenart chosen, each of the next three lists is applied automatically
            // when it holds exactly one entry.
            if (IstBaustellenartAusgewaehlt && AnsprechpartnerAuftraggeberListe != null && AnsprechpartnerAuftraggeberListe.Count() == 1)
            {
                var ansprechpartnerAuftraggeberAuswahlItems = new List<AnsprechpartnerModel>();
                ansprechpartnerAuftraggeberAuswahlItems.Add(AnsprechpartnerAuftraggeberListe.ToList()[0]);
                AnsprechpartnerAuftraggeberAuswahlItems = ansprechpartnerAuftraggeberAuswahlItems;
            }

            // KontrollartListe counts only enabled entries, because its getter filters out
            // disabled ones.
            if (IstBaustellenartAusgewaehlt && KontrollartListe != null && KontrollartListe.Count() == 1)
            {
                KontrollartenAuswahlItem = KontrollartListe.ToList()[0];
            }

            if (IstBaustellenartAusgewaehlt && VerrechnungspositionListe != null && VerrechnungspositionListe.Count() == 1)
            {
                VerrechnungspositionAuswahlItem = VerrechnungspositionListe.ToList()[0];
            }
        }

        #endregion

        /// <summary>
        /// Every assignment runs its own setter, so for example the Baustellenart placeholder
        /// clears IstBaustellenartAusgewaehlt and writes Kontrolle.
        /// </summary>
        private void ResetInputs<T>()
        {
            if (typeof(T) == typeof(AuftraggeberModel))
            {
                BaustellenartAuswahlItem = new BaustellenArtModel();
                FirmaAuswahlItem = new FirmaModel();
                AnsprechpartnerAuftraggeberAuswahlItems = new List<IModelAuswahl>();
                KontrollartenAuswahlItem = new KontrollArtModel();
                VerrechnungspositionAuswahlItem = new VerrechnungsPositionModel();
                // A new Auftraggeber also resets the date to now, which writes Kontrolle through
                // the Datum setter.
                Kontrolle.KontrolleDatum = DateTime.Now;
                Datum = Kontrolle.KontrolleDatum;
            }

            if (typeof(T) == typeof(BaustellenArtModel))
            {
                // A new Baustellenart clears only the Firma; the Auftraggeber-level selections
                // stay.
                FirmaAuswahlItem = new FirmaModel();
            }
        }

        #region AnsprechpartnerAuftraggeberAuswahl
        /// <summary>
        /// Holds the display text built from the chosen contacts.
        /// </summary>
        public string AnsprechpartnerAuftraggeberAuswahlItem
        {
            get { return ansprechpartnerAuftraggeberAuswahlItem; }
            set { SetzeEigenschaft(ref ansprechpartnerAuftraggeberAuswahlItem, value); }
        }

        public IEnumerable<KontrolleAnsprechpartnerModel> KontrolleAnsprechpartner
        {
            get { return kontrolleAnsprechpartner; }
            set
            {
                // Keeps Kontrolle.KontrolleAnsprechpartner as a separate list copy of the assigned
                // sequence.
                if (value != null)
                {
                    Kontrolle.KontrolleAnsprechpartner = value.ToList();
                }
                else
                {
                    Kontrolle.KontrolleAnsprechpartner = null;
                }
                SetzeEigenschaft(ref kontrolleAnsprechpartner, value);
            }
        }

        public IEnumerable<IModelAuswahl> AnsprechpartnerAuftraggeberAuswahlItems
        {
            get { return ansprechpartnerAuftraggeberAuswahlItems; }
            set
            {
                //Delete Potential Kontrolle_Ansprechpartner and save it again
                if (value != null && value.Count() > 0)
                {
                    if (!IsLoading)
                    {
                        // Existing link rows for this Kontrolle are deleted when the record is not
                        // new or when a previous selection existed, and new rows are then
                        // inserted.
                        if (!istNeu || (ansprechpartnerAuftraggeberAuswahlItems != null && ansprechpartnerAuftraggeberAuswahlItems.Count() > 0))
                        {
                            // Loads all link rows and filters them in memory by Kontrolle.ID.
                            var idsKontrolleAnsprechpartner = dbKontrolleAnsprechpartner
                            .Laden(false)
                            .Where(x => x.KontrolleID == Kontrolle.ID).Select(x=>(object)x.ID);
                            dbKontrolleAnsprechpartner.Loeschen(idsKontrolleAnsprechpartner);
                        }

                        //Datenbank is empty caused by reordering after baustellenart-changing (Anpassen Datensätze)
                        foreach (var item in value)
                        {
                            // One link row is stored per selected item, so an item that appears
                            // twice produces two rows.
                            dbKontrolleAnsprechpartner.Hinzufuegen(new KontrolleAnsprechpartnerModel
                            {
                                AnsprechpartnerID = item.ID,
                                KontrolleID = Kontrolle.ID
                            }, false);
                        }

                        //HACK - no updade in DB available signlists for the save trigger.
                        if (Kontrolle.KontrolleAnsprechpartner == null)
                        {
                            Kontrolle.KontrolleAnsprechpartner = new List<KontrolleAnsprechpartnerModel>();
                        }
                        else
                        {
                            Kontrolle.KontrolleAnsprechpartner.Clear();
                        }
                        foreach (var item in value)
                        {
                            var model = new KontrolleAnsprechpartnerModel();
                            model.AnsprechpartnerID = item.ID;
                            model.KontrolleID = Kontrolle.ID;
                            Kontrolle.KontrolleAnsprechpartner.Add(model);
                        }
                    }
                }
                else
                {
                    if (!IsLoading)
                    {
                        // An empty selection deletes all link rows of this Kontrolle, except while
                        // loading.
                        dbKontrolleAnsprechpartner.Loeschen(dbKontrolleAnsprechpartner.Laden(false).Where(x => x.KontrolleID == Kontrolle.ID).Select(x => (object)x.ID));
                    }
                    Kontrolle.KontrolleAnsprechpartner = null;
                }
                SetzeEigenschaft(ref ansprechpartnerAuftraggeberAuswahlItems, value);

                AnsprechpartnerAuftraggeberAuswahlItem = string.Empty;
                foreach (var item in value)
                {
                    // Joins the names with "; ", so for example the contacts "Meier" and "Kurz"
                    // become "Meier; Kurz".
                    AnsprechpartnerAuftraggeberAuswahlItem = AnsprechpartnerAuftraggeberAuswahlItem + (AnsprechpartnerAuftraggeberAuswahlItem.Length > 0? "; " : string.Empty) + item.Bezeichnung;
                }
            }
        }

        #endregion

        #region KontrollartenAuswahl
        public IModelAuswahl KontrollartenAuswahlItem
        {
            get { return kontrollartenAuswahlItem; }
            set
            {
                // Kontrolle is updated first and written only when a previous selection existed,
                // the reference changed and the new ID is non-zero.
                Kontrolle.KontrollArt = value as KontrollArtModel;
                Kontrolle.KontrollArtID = value==null ? (int?) null : value.ID;
                if (kontrollartenAuswahlItem!=null && value != kontrollartenAuswahlItem && value.ID != 0)
                {
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                }
                SetzeEigenschaft(ref kontrollartenAuswahlItem, value);
            }
        }
        #endregion

        #region VerrechnungspositionAuswahl
        public IModelAuswahl VerrechnungspositionAuswahlItem
        {
            get { return verrechnungspositionAuswahlItem; }
            set
            {
                // Follows the same rule as KontrollartenAuswahlItem: a null value stores a null
                // ID, and a placeholder with ID 0 is never written.
                Kontrolle.VerrechnungsPosition = value as VerrechnungsPositionModel;
                Kontrolle.VerrechnungsPositionID = value == null ? (int?)null : value.ID;

                if (verrechnungspositionAuswahlItem!=null && value != verrechnungspositionAuswahlItem && value.ID != 0)
                {
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                }
                SetzeEigenschaft(ref verrechnungspositionAuswahlItem, value);
            }
        }
        #endregion

        #region AuftragsNummerAuswahl
        public string AuftragsnummerAuswahl
        {
            get { return auftragsnummerAuswahl; }
            set
            {
                // Writes only when the old value was non-blank and differs. For example, "" to
                // "A1" updates Kontrolle only in memory, while "A1" to "A2" writes it.
                Kontrolle.AuftragsNummer = value;
                if (!string.IsNullOrWhiteSpace(auftragsnummerAuswahl) && value != auftragsnummerAuswahl)
                {
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                }
                SetzeEigenschaft(ref auftragsnummerAuswahl, value);
            }
        }
        #endregion

        #region ArbeitsverantwortlicherAuswahl
        public string ArbeitsverantwortlicherAuswahl
        {
            get { return arbeitsverantwortlicherAuswahl; }
            set
            {
                Kontrolle.Arbeitsverantwortlicher = value;
                // Uses the same rule as AuftragsnummerAuswahl: the first fill from blank is kept
                // only in memory.
                if (!string.IsNullOrWhiteSpace(arbeitsverantwortlicherAuswahl) && value != arbeitsverantwortlicherAuswahl)
                {
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                }
                SetzeEigenschaft(ref arbeitsverantwortlicherAuswahl, value);
            }
        }
        #endregion

        #region BaumassnahmenAuswahl
        public string BaumassnahmenAuswahl
        {
            get { return baumassnahmenAuswahl; }
            set
            {
                Kontrolle.Baumassnahme = value;
                // Here the new value decides: any non-blank value that differs is written, for
                // example "" to "Kanal" writes, while "Kanal" to "" does not.
                if (!string.IsNullOrWhiteSpace(value) && value != baumassnahmenAuswahl) {
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                }
                SetzeEigenschaft(ref baumassnahmenAuswahl, value);
            }
        }
        #endregion

        #region OrtAuswahl
        public string OrtAuswahl
        {
            get { return ortAuswahl; }
            set
            {
                Kontrolle.OrtName = value;
                // Writes whenever the new town name is non-blank and differs.
                if (!string.IsNullOrWhiteSpace(value) && value != ortAuswahl) {
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                }
                SetzeEigenschaft(ref ortAuswahl, value);
            }
        }
        #endregion

        #region PLZAuswahl
        public string PLZAuswahl
        {
            get { return pLZAuswahl; }
            set
            {
                Kontrolle.OrtPlz = value;
                // Writes whenever the new postal code is non-blank and differs.
                if (!string.IsNullOrWhiteSpace(value) && value != pLZAuswahl) {
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                }

                SetzeEigenschaft(ref pLZAuswahl, value);
            }
        }
        #endregion

        #region StraßeAuswahl
        public string StrasseAuswahl
        {
            get { return straßeAuswahl; }
            set
            {
                Kontrolle.Strasse = value;
                // Writes whenever the new street is non-blank and differs.
                if (!string.IsNullOrWhiteSpace(value) && value != straßeAuswahl) {
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                }
                SetzeEigenschaft(ref straßeAuswahl, value);
            }
        }
        #endregion

        #region DatumAuswahl
        public DateTime Datum
        {
            get { return datum; }
            set
            {
                // Uses the field _kontrolle directly, which requires Kontrolle to be set.
                // Kontrolle is written and the change raised only when the date really changes.
                _kontrolle.KontrolleDatum = value;
                if (value!= datum) {
                    datum = value;
                    dbKontrolle.HinzufügenOderErsetzen(Kontrolle, false);
                    OnPropertyChanged(nameof(Datum));
                }
            }
        }
        #endregion

        #region IstAuftraggeberAusgewaehlt
        public bool IstAuftraggeberAusgewaehlt
        {
            get { return istAuftraggeberAusgewaehlt; }
            set
            {
                SetzeEigenschaft(ref istAuftraggeberAusgewaehlt, value);
            }
        }

        #endregion

        #region IstBaustellenartAusgewaehlt
        public bool IstBaustellenartAusgewaehlt
        {
            get { return istBaustellenartAusgewaehlt; }
            set
            {
                SetzeEigenschaft(ref istBaustellenartAusgewaehlt, value);
            }
        }
        #endregion

        #region IstFirmaAusgewaehlt
        public bool IstFirmaAusgewaehlt
        {
            get { return istFirmaAusgewaehlt; }
            set
            {
                // Raises a notification on every assignment, even when the value is unchanged.
                istFirmaAusgewaehlt = value;
                OnPropertyChanged(nameof(IstFirmaAusgewaehlt));
            }
        }
        #endregion

        #region Commands
        public Command ZusammenfassungCommand { get; set; }
        public Command AddresseAuswaehlenCommand { get; set; }
        public Command AuswahlCommand { get; set; }
        public Command AuswahlWarnungAuftraggeberCommand { get; set; }
        public Command AuswahlWarnungBaustellenartCommand { get; set; }
        #endregion

        #region Listeneigenschaften
        public IEnumerable<AuftraggeberModel> AuftraggeberListe
        {
            get { return auftraggeberListe; }
            set { SetzeEigenschaft(ref auftraggeberListe, value); }
        }

        public IEnumerable<BaustellenArtModel> BaustellenartListe
        {
            get { return baustellenartListe; }
            set { SetzeEigenschaft(ref baustellenartListe, value); }
        }

        public IEnumerable<FirmaModel> FirmaListe
        {
            get { return firmaListe; }
            set { SetzeEigenschaft(ref firmaListe, value); }
        }

        public IEnumerable<AnsprechpartnerModel> AnsprechpartnerAuftraggeberListe
        {
            get { return ansprechpartnerAuftraggeberListe; }
            set { SetzeEigenschaft(ref ansprechpartnerAuftraggeberListe, value); }
        }

        public IEnumerable<KontrollArtModel> KontrollartListe
        {
            get
            {
                // Hides disabled Kontrollarten, and a null list reads as empty, so callers never
                // receive null.
                return (kontrollartListe?.Where(ka => ka.IsDisabled == false) ??
                        new List<KontrollArtModel>());
            }
            set { SetzeEigenschaft(ref kontrollartListe, value); }
        }

        public IEnumerable<VerrechnungsPositionModel> VerrechnungspositionListe
        {
            get { return verrechnungspositionListe; }
            set { SetzeEigenschaft(ref verrechnungspositionListe, value); }
        }

        public IEnumerable<ClientFieldLabelModel> ClientFieldLabels
        {
            get { return _clientFieldLabels; }
            // The setter ignores assignments; the labels change only through SetClientFieldLabels.
            private set { return; }
        }


        /// <summary>
        /// True for any record not yet transferred, and for a transferred record only when
        /// UnterschriftQSBild is non-blank.
        /// </summary>
        public bool IsZusammenfassungAvailable { get { return !Kontrolle.Uebertragen || !string.IsNullOrWhiteSpace(Kontrolle.UnterschriftQSBild); } }


        #endregion
        public bool IsLoading { get; private set; }
        /// <summary>
        /// Reloads the selections synchronously, then reloads the criteria from the database on a
        /// background thread without waiting for it.
        /// </summary>
        public void ReloadKontrolle()
        {
            LoadKontrolle(Kontrolle);

            Task.Run(() =>
            {
                KontrolleTransferHelper.LadeKontrollKriterien(Kontrolle, forceDBReload: true);
            });
        }

        /// <summary>
        /// Load Criterias
        /// </summary>
        public void Recalc()
        {
            // Transferred records keep their criteria as they are.
            if (!Kontrolle.Uebertragen)
            {
                Task.Run(() =>
                {
                    KontrolleTransferHelper.LadeKontrollKriterien(Kontrolle, forceDBReload: true);
                });
            }
        }

        public void SaveEvent(object sender, EventArgs e)
        {
            // Transferred records are never written here; otherwise Kontrolle is stored and a
            // Reload message carrying it is sent.
            if (Kontrolle.Uebertragen) { return; }

            new Datenbank<KontrolleModel>().HinzufügenOderErsetzen(Kontrolle, false);
            MessagingCenter.Send(this, "Reload", Kontrolle);
        }

        private bool IsClientLabelActive(string clientLabel)
        {
            // Matches labels by FieldLabelValue; a label with no match counts as inactive.
            var fieldLabelModel = ClientFieldLabels.FirstOrDefault(e => e.FieldLabelValue == clientLabel);
            return fieldLabelModel != null && fieldLabelModel.IsActive;
        }

        private void UwpResizeHelper()
        {
            // Only on Windows is the main window resized through the registered IResizeService.
            if (Device.OS == TargetPlatform.Windows)
            {
                var resizeService = DependencyService.Get<IResizeService>();
                resizeService.ResizeMainWindow();
            }
        }

    }
}
