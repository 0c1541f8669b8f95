/*
 * Backs the summary screen of one site inspection (KontrolleModel) by copying its fields into
 * bindable properties, loading both signature images from files, and building the notes text from
 * defect notes, general notes and positive aspects. The constructor runs these steps in a fixed
 * order: transfer status, then model fields, then images, then SQL queries for defect and positive
 * criteria, then client module checks, and last the commands. The signature commands open a popup,
 * and the popup's callback stores the image path and calls Save to write the model back.
 * KontrolleStatus decides IstNichtUebertragen and Edit, which lock editing, signing and repeated
 * transfers once a transfer has started.
 */
using System;
using System.Threading.Tasks;
using LanroRen.Helpers;
using LanroRen.Models;
using Xamarin.Forms;
using LanroRen.Data;
using System.Linq;
using System.Collections.Generic;
using LanroRen.Utilites;
using LanroRen.Utilites.Translation;
using System.IO;
using System.Collections.ObjectModel;
using LanroRen.Utilites.Extensions;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace LanroRen.Views.Zusammenfassung
{
	public class ZusammenfassungViewModel : ViewModels.BasisViewModel
	{
		/// <summary>
		/// These caps are enforced twice: the Notizen and PositiveAspekte setters truncate with an
		/// alert, and NotizenSpeichern, PositiveAspekteSpeichern and Save cut the text again before
		/// writing it to the model.
		/// </summary>
		const int maxLengthNotizen = 20000;
		const int maxLengthPostiveAspekte = 10000;
		string arbeitsverantwortlicher;
		string baustellenart;
		string baumassnahme;
		string strasse;
		string ort;
		string positiveAspekte;
		string notizen;
		bool positiveAspekteErwaehnen;

		public static bool UwpTransferHelperUebertragen = false;
		public static string UwpTransferHelperPageAddress;
		public static string UwpTransferHelperLatestStatus;

		//Ertellte Liste mit allen Maengel
		List<ErgebnisMaengel> kmList { get; set; }
		string pathQS;

		/// <summary>
		/// Every assigned value goes through ToCorrectFilePathSigniture, so the stored path is
		/// normalised even when a caller passes a raw file name. Save copies it into
		/// UnterschriftQSBild.
		/// </summary>
		string PathQS {
			get {
				return pathQS;
			}
			set {
				pathQS = value.ToCorrectFilePathSigniture ();
			}
		}

		string pathAV;

		/// <summary>
		/// Works like PathQS, but for the site manager's signature; Save copies it into
		/// UnterschriftAVBild.
		/// </summary>
		string PathAV {
			get {
				return pathAV;
			}
			set {
				pathAV = value.ToCorrectFilePathSigniture ();
			}
		}

		/// <summary>
		/// Stays null until SetClientFieldLabels runs near the end of the constructor.
		/// </summary>
		private IEnumerable<ClientFieldLabelModel> _clientFieldLabels = null;

		public Command ShowPopUpCommandQS { get; set; }

		public Command ShowPopUpCommandAV { get; set; }

		public Command UbertragenCommand { get; set; }

		public KontrolleModel Baustellenkontrolle { get; set; }

		/// <summary>
		/// Looks only at whether the Notizen text is non-empty, not at the defect list;
		/// HasNoMaengel is its exact negation.
		/// </summary>
		public bool HasMaengel {
			get {
				return string.IsNullOrEmpty (Notizen) == false;
			}
		}

		public bool HasNoMaengel {
			get {
				return string.IsNullOrEmpty (Notizen) == true;
			}
		}

		/// <summary>
		/// Writes the current Notizen, truncated to maxLengthNotizen, into the model and updates
		/// the database row. A null Notizen leaves the model untouched.
		/// </summary>
		public void NotizenSpeichern ()
		{
			if (Notizen != null) {
				Baustellenkontrolle.Notizen = Notizen.Length > maxLengthNotizen ? Notizen.Substring (0, maxLengthNotizen) : Notizen;
				dbKontrolle.Update (Baustellenkontrolle, false);
			}
		}

		string kontrolleStatus;

		/// <summary>
		/// Both IstNichtUebertragen and Edit are derived from this value, so the setter raises
		/// change notifications for them. The values used here are "NEW", "IN_TRANSFER" and
		/// "TRANSFERRED".
		/// </summary>
		internal string KontrolleStatus {
			get { return kontrolleStatus; }
			set {
				kontrolleStatus = value;
				OnPropertyChanged ("IstNichtUebertragen");
				OnPropertyChanged ("Edit");
			}
		}

		/// <summary>
		/// Any status other than IN_TRANSFER or TRANSFERRED, null included, counts as not yet
		/// transferred and allows editing, signing and starting a transfer.
		/// </summary>
		public bool IstNichtUebertragen {
			get {
				if (KontrolleStatus == "IN_TRANSFER" || KontrolleStatus == "TRANSFERRED") {
					return false;
				} else {
					return true;
				}
			}
		}

		/// <summary>
		/// Same pattern as NotizenSpeichern: the text is truncated to maxLengthPostiveAspekte
		/// before it goes into the model and the database row.
		/// </summary>
		public void PositiveAspekteSpeichern ()
		{
			if (PositiveAspekte != null) {
				Baustellenkontrolle.PositiveAspekte = PositiveAspekte.Length > maxLengthPostiveAspekte ? PositiveAspekte.Substring (0, maxLengthPostiveAspekte) : PositiveAspekte;
				dbKontrolle.Update (Baustellenkontrolle, false);
			}
		}

		/// <summary>
		/// Input that is too long triggers an alert, which is not awaited, and is cut to the first
		/// 10000 characters; a 10005-character value keeps characters 0 to 9999. Generated text
		/// assigned by RenewPositiveNotizen goes through the same check.
		/// </summary>
		public string PositiveAspekte {
			get { return positiveAspekte; }
			set {
				if (value != null && value.Length > maxLengthPostiveAspekte) {
					var errors = string.Format (TranslationModule.Trans("LanroRen.MaxLengthExceededTruncation", "{0} exceeds maximum allowed length of {1}."), TranslationModule.Trans("LanroRen.PositiveAspekte", "PositiveAspekte"), Convert.ToString (maxLengthPostiveAspekte) );
					Application.Current.MainPage.DisplayAlert (TranslationModule.Trans ("LanroRen.ValidationFailed", "Validation failed!"), string.Format (TranslationModule.Trans("LanroRen.InputInvalid", "Input invalid:\n\n{0}\n"), errors), "OK");
					value = value.Substring (0, maxLengthPostiveAspekte);
				}
				SetzeEigenschaft (ref positiveAspekte, value);
			}
		}

		/// <summary>
		/// Same truncation as PositiveAspekte, with a limit of 20000. RenewMaengelNotizen assigns
		/// its generated text here, so a long generated summary can also raise the alert.
		/// </summary>
		public string Notizen {
			get { return notizen; }
			set {
				if (value != null && value.Length > maxLengthNotizen) {
					var errors = string.Format (TranslationModule.Trans("LanroRen.MaxLengthExceededTruncation", "{0} exceeds maximum allowed length of {1}."), TranslationModule.Trans("LanroRen.Notizen", "Notiz"), Convert.ToString (maxLengthNotizen) );
					Application.Current.MainPage.DisplayAlert (TranslationModule.Trans ("LanroRen.ValidationFailed", "Validation failed!"), string.Format (TranslationModule.Trans("LanroRen.InputInvalid", "Input invalid:\n\n{0}\n"), errors), "OK");
					value = value.Substring (0, maxLengthNotizen);
				}
				SetzeEigenschaft (ref notizen, value);
			}
		}

		/// <summary>
		/// Set in the constructor to true only when the control's client has the module for
		/// mentioning positive aspects.
		/// </summary>
		public bool IsPositiveAspekteErwaehnen { get; set; }

		/// <summary>
		/// The model and the database are written only when the value actually changes. In the
		/// constructor the field starts as false, so a true value from the model is written back
		/// once.
		/// </summary>
		public bool PositiveAspekteErwaehnen {
			get { return positiveAspekteErwaehnen; }
			set {
				if (value != positiveAspekteErwaehnen)
				{
					Baustellenkontrolle.PositiveAspekteErwaehnen = value;
					dbKontrolle.Update(Baustellenkontrolle, false);
				}
				SetzeEigenschaft (ref positiveAspekteErwaehnen, value);
			}
		}

		public string Arbeitsverantwortlicher {
			get { return arbeitsverantwortlicher; }
			set { SetzeEigenschaft (ref arbeitsverantwortlicher, value); }
		}

		public string Baustellenart {
			get { return baustellenart; }
			set { SetzeEigenschaft (ref baustellenart, value); }
		}

		public string Baumassnahme {
			get {
				return baumassnahme;
			}
			set { SetzeEigenschaft (ref baumassnahme, value); }
		}

		public string Strasse {
			get {
				return strasse;
			}
			set { SetzeEigenschaft (ref strasse, value); }
		}

		public string Ort {
			get { return ort; }
			set { SetzeEigenschaft (ref ort, value); }
		}

		ImageSource unterschriftQualitaetssicherung;

		public ImageSource UnterschriftQualitaetssicherung {
			get { return unterschriftQualitaetssicherung; }
			set {
				SetzeEigenschaft (ref unterschriftQualitaetssicherung, value);
				OnPropertyChanged ("UnterschriftQualitaetssicherungImage");
			}
		}

		/// <summary>
		/// This is the property used for image binding. When there is no signature, it falls back
		/// to "empty.png" through the implicit string-to-ImageSource conversion. The setter writes
		/// the same backing field under the name UnterschriftQualitaetssicherung.
		/// </summary>
		public ImageSource UnterschriftQualitaetssicherungImage {
			get {
				if (unterschriftQualitaetssicherung != null) {
					return unterschriftQualitaetssicherung;
				} else {
					return "empty.png";					
				}
			}
			set {
				SetzeEigenschaft (ref unterschriftQualitaetssicherung, value, "UnterschriftQualitaetssicherung");
			}
		}


		public ObservableCollection<ErgebnisMaengel> KontrolleMaengel { get; set; }

		ImageSource unterschriftArbeitsverantwortlicher;

		/// <summary>
		/// The setter also raises a change for the Image variant, so the fallback binding refreshes
		/// when the signature is set or cleared.
		/// </summary>
		public ImageSource UnterschriftArbeitsverantwortlicher {
			get { return unterschriftArbeitsverantwortlicher; }
			set {
				SetzeEigenschaft (ref unterschriftArbeitsverantwortlicher, value);
				OnPropertyChanged ("UnterschriftArbeitsverantwortlicherImage");
			}
		}

		public ImageSource UnterschriftArbeitsverantwortlicherImage {
			get {
				if (unterschriftArbeitsverantwortlicher != null) {
					return unterschriftArbeitsverantwortlicher;
				} else {
					return "empty.png";
				}
			}
			set {
				SetzeEigenschaft (ref unterschriftArbeitsverantwortlicher, value, "UnterschriftArbeitsverantwortlicher");
			}
		}

		/// <summary>
		/// Inverts the model's EinverstaendnisAV and reads Baustellenkontrolle directly, so the
		/// model must be assigned first. The setter broadcasts the agreement value itself, not the
		/// negated flag.
		/// </summary>
		public bool NoEinverstaendnisAV {
			get { 
				return !Baustellenkontrolle.EinverstaendnisAV;
			}
			set {
				Baustellenkontrolle.EinverstaendnisAV = !value;
				MessagingCenter.Send (this, "EinverstaendnissAV", !value);
				OnPropertyChanged ("NoEinverstaendnisAV");
			}
		}

		Datenbank<KontrolleModel> dbKontrolle = new Datenbank<KontrolleModel>();

		public IEnumerable<ClientFieldLabelModel> ClientFieldLabels
		{
			get {
                return _clientFieldLabels;
			}
            private set { }
        }

		public bool IsAVEinverstandenModule { get; private set; }

        /// <summary>
        /// The whole body runs inside one try block. If any step throws, the error is shown through
        /// ExceptionHelper and the later members, such as the commands, stay unset.
        /// </summary>
        public ZusammenfassungViewModel (KontrolleModel kontrolle)
		{
			try
			{
				// Uebertragen takes precedence over Status. An untransferred model keeps
				// IN_TRANSFER, and every other status is shown as NEW.
				if (kontrolle.Uebertragen) {
					KontrolleStatus = "TRANSFERRED";
				} else {
					KontrolleStatus = kontrolle.Status == "IN_TRANSFER" ? "IN_TRANSFER" : "NEW";
				}

				Baustellenkontrolle = kontrolle;

				Arbeitsverantwortlicher = Baustellenkontrolle.Arbeitsverantwortlicher;
				Baustellenart = Baustellenkontrolle.BaustellenArt.Bezeichnung;
				Baumassnahme = Baustellenkontrolle.Baumassnahme;
				Strasse= Baustellenkontrolle.Strasse;
				Ort = Baustellenkontrolle.OrtName;

				if (!string.IsNullOrWhiteSpace (Baustellenkontrolle.UnterschriftQSBild)) {
					PathQS = Baustellenkontrolle.UnterschriftQSBild.ToCorrectFilePathSigniture();

					// The file is read into a byte array once, so the ImageSource factory can hand
					// out a fresh MemoryStream each time the image asks for its stream.
					var stream = DependencyService.Get<ISaveAndLoad> ().LoadStream (PathQS).ToByteArray ();
					UnterschriftQualitaetssicherung = ImageSource.FromStream( () => { return new MemoryStream(stream); } );
				}

				try
				{
					if (!string.IsNullOrWhiteSpace (Baustellenkontrolle.UnterschriftAVBild)) {
						PathAV = Baustellenkontrolle.UnterschriftAVBild.ToCorrectFilePathSigniture();

						var stream = DependencyService.Get<ISaveAndLoad> ().LoadStream (PathAV).ToByteArray ();
						UnterschriftArbeitsverantwortlicher = ImageSource.FromStream (() => {
							return new MemoryStream (stream);
						});
					}
				}
				catch(Exception)
				{
					throw;
				}

				// These assignments copy the stored texts. For controls that have not been
				// transferred, RenewPositiveNotizen and RenewMaengelNotizen overwrite
				// PositiveAspekte and Notizen further down.
				Notizen = Baustellenkontrolle.Notizen;
				PositiveAspekteErwaehnen= Baustellenkontrolle.PositiveAspekteErwaehnen;

				PositiveAspekte= Baustellenkontrolle.PositiveAspekte;

				// Selects the criteria of this control that are flagged as defects. Each
				// KriterienKennung is group.rubric.code, with the code left-padded to at least
				// three digits: Kennzahl 7 gives substr('00007', -3) = '007', so the result is
				// '2.3.007'; Kennzahl 1234 gives min(-3,-4) = -4, which keeps '1234'. A missing
				// note becomes '', and missing points fall back to bk.Soll.
				kmList = new Datenbank<KontrolleRubrikModel>().Query<ErgebnisMaengel> ("SELECT kk.ID, bg.Nummer||'.'||br.Nummer||'.'||substr('0000'||bk.Kennzahl,min(-3,-length(bk.Kennzahl))) as KriterienKennung,  COALESCE(kk.Note,'') as Notiz,  bk.Bezeichnung as KriterienText, bk.ID as BewertungsKriteriumID, COALESCE(kk.Punkte,bk.Soll) as KriterienPunkte FROM [KontrolleRubrikModel] kr INNER JOIN [KontrolleKriteriumModel] kk ON kk.KontrolleRubrikID=kr.ID INNER JOIN [BewertungsKriteriumModel] bk ON bk.ID=kk.BewertungsKriteriumID INNER JOIN [BewertungsRubrikModel] br ON br.ID=bk.BewertungsRubrikID INNER JOIN [BewertungsGruppeModel] bg ON bg.ID=br.BewertungsGruppeID WHERE kk.MaengelFlag==1 AND kr.KontrolleID=" + Baustellenkontrolle.ID);

				// The observable copy feeds the list on screen. kmList stays separate and is used
				// when the notes text is rebuilt.
				KontrolleMaengel = new ObservableCollection<ErgebnisMaengel> (kmList);

				// Positive aspects must be rebuilt first, because RenewMaengelNotizen appends the
				// current PositiveAspekte at the end of Notizen.
				RenewPositiveNotizen (Baustellenkontrolle);
				RenewMaengelNotizen (Baustellenkontrolle, kmList, NoEinverstaendnisAV);

				// The placeholder entry goes only into KontrolleMaengel, not into kmList, so it
				// never shows up in the generated notes.
				if (KontrolleMaengel.Count () == 0) {
					KontrolleMaengel.Add (new ErgebnisMaengel () { KriterienText =  TranslationModule.GetInstance().Translate("LanroRen.Keine Mängel", "Keine Mängel")});
				}

				// KontrolleMaengel is a plain auto-property, so the bound view is told about it
				// explicitly here.
				OnPropertyChanged ("KontrolleMaengel");
				OnPropertyChanged ("Notizen");
				OnPropertyChanged ("PositiveAspekte");

				SetClientFieldLabels(kontrolle);

				//calculate IsPositiveAspekteErwaehnen
				IsPositiveAspekteErwaehnen = false;
				var auftraggeberModulDB = new Datenbank<AuftraggeberModulesModel> ();
				var auftraggeberModule = auftraggeberModulDB.Laden (false).Where (am => am.AuftraggeberID == kontrolle.AuftraggeberID);
				var ModulPA = new Datenbank<ModulesModel> ().Laden (m => m.Name == ModulesModel.KnownModules.PositiveAspekteErwähnen, false).FirstOrDefault();

				// Becomes true when any of the client's module rows refers to the module for
				// mentioning positive aspects.
				if (ModulPA != null && auftraggeberModule != null) {
					foreach (var module in auftraggeberModule) {
						if (module.ModuleID == ModulPA.ID) {
							IsPositiveAspekteErwaehnen = true;
						}
					}
                }

				// Same check for the site manager agreement module: the flag is true only when a
				// client module row exists for that module ID.
				var ModulAVEinverstanden = new Datenbank<ModulesModel>().Laden(m => m.Name == ModulesModel.KnownModules.AVEinverständnis, false).FirstOrDefault();
				IsAVEinverstandenModule = false;
				if (ModulAVEinverstanden != null) {
					var moduleAV = new Datenbank<AuftraggeberModulesModel>().Laden(false).Where(am => am.AuftraggeberID == kontrolle.AuftraggeberID && am.ModuleID == ModulAVEinverstanden.ID).FirstOrDefault();
					IsAVEinverstandenModule = (moduleAV != null);
				}

				// If the control is not yet transferred and the device is online, the status is
				// set to IN_TRANSFER, the control is handed to CheckKontrolle, and the view shows
				// its confirmation popup, which is not awaited. If the device is offline, only an
				// alert is shown. Exceptions are logged through xLogger.
				UbertragenCommand = new Command (async () => {
					if (IstNichtUebertragen)
					{
						try
						{
							if (CrossConnectivity.Current.IsConnected) {
								KontrolleStatus = "IN_TRANSFER";
								OnPropertyChanged ("IstNichtUebertragen");
								// The current page is expected to be a ZusammenfassungView inside
								// a NavigationPage. Otherwise the following call throws, and the
								// catch below logs the exception.
								var zusammenfassungView = (Application.Current.MainPage as NavigationPage).CurrentPage as ZusammenfassungView;
								Helpers.CheckKontrolle.Kontrolle = kontrolle;
                                zusammenfassungView.TransferConfirmPopUpAsync();
							} else {
								await Application.Current.MainPage.DisplayAlert (TranslationModule.GetInstance().Translate("LanroRen.ConnectionError", "Netzwerk nicht verbunden."), TranslationModule.GetInstance().Translate("LanroRen.ConnectionErrorDescription", "Bitte stellen sie sicher das eine aktive Internetverbindung besteht und versuchen sie es dann erneut."), TranslationModule.GetInstance().Translate ("LanroRen.OK", "OK"));
							}
						}catch (Exception e) {
							xLogger.Report(e);
						}
					}
					else
					{
						// When a transfer has already started, the stored record is reloaded.
						// Unless the database already says TRANSFERRED, its status becomes
						// TRANSFER_CANCELATION while the transfer helper is running, or NEW
						// otherwise. The view model's own KontrolleStatus is left unchanged.
						var savedKontrolle = dbKontrolle.Laden (kontrolle.ID);
						if (savedKontrolle.Status != "TRANSFERRED") {
							kontrolle.Status = KontrolleTransferHelper.GetInstance().Transfering ? "TRANSFER_CANCELATION" : "NEW";
							dbKontrolle.Update (kontrolle, false);
						}
					}
				});

				// The command parameter must be the tapped Image. The callback clears the old
				// image, stores the new path, reloads the bytes, and then calls Save, which
				// persists the path and the signature flags.
				ShowPopUpCommandQS = new Command((sender) =>
				{
					if (IstNichtUebertragen)
					{
						ShowUnterschriftsPanel((Image) sender, "_QS", (string pFileName) => {
							UnterschriftQualitaetssicherung = null;
							PathQS = pFileName.ToCorrectFilePathSigniture();
							var stream=DependencyService.Get<ISaveAndLoad>().LoadStream(pFileName.ToCorrectFilePathSigniture()).ToByteArray();
							UnterschriftQualitaetssicherung = ImageSource.FromStream( () => { return new MemoryStream(stream); } );
							Save ();
						});
					}
				});
				
				// Same flow as the quality assurance signature, using the "_AV" postfix and the
				// site manager fields.
				ShowPopUpCommandAV = new Command((sender) =>
				{
					if(IstNichtUebertragen)
					{
						ShowUnterschriftsPanel((Image) sender, "_AV", (string pFileName) => {
							UnterschriftArbeitsverantwortlicher = null;
							PathAV = pFileName.ToCorrectFilePathSigniture();
							var stream=DependencyService.Get<ISaveAndLoad>().LoadStream(pFileName.ToCorrectFilePathSigniture()).ToByteArray();
							UnterschriftArbeitsverantwortlicher = ImageSource.FromStream( () => { return new MemoryStream(stream); } );
							Save ();
						});
					} 
				});
			}
			catch (Exception ex)
			{
				ExceptionHelper.DisplayErrorMessage (ex);
			}
		}

		private void SetClientFieldLabels(KontrolleModel kontrolle)
        {
            // Loads the label settings of the control's client, which are matched by ClientID
            // against AuftraggeberID.
            _clientFieldLabels = new Datenbank<ClientFieldLabelModel>().Laden(p => p.ClientID == kontrolle.AuftraggeberID, true);
            OnPropertyChanged("ClientFieldLabels");
        }

		/// <summary>
		/// Runs only for controls that have not been transferred. It builds one line per criterion
		/// that has a note but no defect flag, such as "zu 2.3.007:  text", and separates the lines
		/// with a blank line. Quotes in the translated word are doubled so it stays a valid SQL
		/// literal.
		/// </summary>
		void RenewPositiveNotizen (KontrolleModel kontrolle)
		{
			if (!kontrolle.Uebertragen) {
				string newPositiveAspekte = "";
				var  maengelZu = TranslationModule.Trans ("LanroRen.MaengelZu", "zu");
				var maengelZuSql = (maengelZu ?? "").Replace ("'", "''");
				var nList = new Datenbank<KontrolleRubrikModel>().Query<Ergebnis> ("SELECT substr('"+maengelZuSql+" '||bg.Nummer||'.'||br.Nummer||'.'||substr('0000'||bk.Kennzahl,min(-3,-length(bk.Kennzahl)))||':  '||COALESCE(kk.Note,'-- keine Notiz --'),1) as Note FROM [KontrolleRubrikModel] kr INNER JOIN [KontrolleKriteriumModel] kk ON kk.KontrolleRubrikID=kr.ID INNER JOIN [BewertungsKriteriumModel] bk ON bk.ID=kk.BewertungsKriteriumID INNER JOIN [BewertungsRubrikModel] br ON br.ID=bk.BewertungsRubrikID INNER JOIN [BewertungsGruppeModel] bg ON bg.ID=br.BewertungsGruppeID WHERE kk.Note<>'' and kk.Note NOT NULL AND COALESCE(kk.MaengelFlag,0)==0 AND kr.KontrolleID=" + Baustellenkontrolle.ID);

				for (int i=0; i < nList.Count; i++) {
					newPositiveAspekte += nList [i].Note + "\n\n";
				}

				// The assignment goes through the PositiveAspekte setter, so the length check and
				// the change notification both apply.
				PositiveAspekte= newPositiveAspekte; // EVENT!
			}
		}

		/// <summary>
		/// On a worker thread, finds the kmList entry with the criterion's ID and copies its note,
		/// then rebuilds Notizen on the main thread. If no entry matches, the exception is
		/// swallowed and the notes stay unchanged.
		/// </summary>
		public async Task RenewMaengelNotizenAsync (KontrolleKriteriumModel kontrolleKriteriumModel)
		{
			await Task.Run (() => {
				try {
					var ergebnisMangel = kmList.Where (x => x.ID == kontrolleKriteriumModel.ID).FirstOrDefault ();
					ergebnisMangel.Notiz = kontrolleKriteriumModel.Note;
					Device.BeginInvokeOnMainThread (() => RenewMaengelNotizen (Baustellenkontrolle, kmList, NoEinverstaendnisAV));
				} catch (Exception) {
				}
			});
		}

		/// <summary>
		/// The order of the text is: the defect header once, before the first defect that has a
		/// note, then the defect lines, then the general notes, then the positive aspects. Notes
		/// that are empty or just "\r" are skipped.
		/// </summary>
		void RenewMaengelNotizen (KontrolleModel kontrolle, List<ErgebnisMaengel> kmList, bool noEinverstaendnisAV)
		{
			if (!kontrolle.Uebertragen) {
				string newNotice = "";
				bool maengelExists = false;

				if (kmList != null && kmList.Count > 0) {
					foreach (var k in kmList) {
						if (!string.IsNullOrEmpty (k.Notiz) && k.Notiz != "\r") {
							if (!maengelExists) {
								newNotice += TranslationModule.Trans("LanroRen.MaengelTitel", "Mängel:\n");
								maengelExists = true;
							}
							newNotice += TranslationModule.Trans("LanroRen.MaengelZu","zu") + " " + k.KriterienKennung + ":  " + k.Notiz + "\n\n";
						}
					}
				}

				if (!string.IsNullOrEmpty (kontrolle.AllgemeineNotizen)) {
					newNotice += TranslationModule.GetInstance().Translate("LanroRen.AllgemeineNotizen", "Allgemeine Notizen") + ":  " + kontrolle.AllgemeineNotizen + "\n\n";
				}


				if (!string.IsNullOrEmpty (PositiveAspekte)) {
					newNotice += string.Format (TranslationModule.Trans("LanroRen.PositivTitel", "Positives:\n\n")+ "{0}", PositiveAspekte);
				}

				// Trailing newlines are trimmed and exactly one is added back; a single defect
				// note gives "Mängel:\nzu 2.3.007:  Kabel\n".
				Notizen = newNotice.TrimEnd ('\n') + "\n";
			}
		}
		//!!! Macht das Pop-Up der UNTERSCHRIFT
		public void ShowUnterschriftsPanel (Image sender, string postFix, Action<string> executeAfterDone) {
			// The popup is keyed by the control ID and the postfix "_QS" or "_AV".
			var popUp = new UnterschriftPopup (Baustellenkontrolle.ID, postFix);

			// The callback runs only when the popup closes with a non-blank signature and an image
			// path. For "_AV", UnterschriftAVDatum is set after the callback has run.
			popUp.Disappearing += (s, e) => {
				if(popUp != null && !popUp.HasBlankSignature && popUp.ImageSource != null) {
					executeAfterDone(popUp.ImageSource);
					// hier das AV-Timestamp-Set 
					if (postFix.Equals ("_AV")) {
						Baustellenkontrolle.UnterschriftAVDatum = DateTime.Now;
					}
				}
			};
			PopupNavigation.PushAsync (popUp, true);
		}

		/// <summary>
		/// Copies the editable fields back into the model. If BaustellenArt is missing, it is
		/// loaded by its ID before the site type name is written into it. The model is then stored
		/// with HinzufügenOderErsetzen.
		/// </summary>
		public void Save() {
			if (Baustellenkontrolle == null)
				return;

			Baustellenkontrolle.Arbeitsverantwortlicher = Arbeitsverantwortlicher;
			if (Baustellenkontrolle.BaustellenArt == null) {
				Baustellenkontrolle.BaustellenArt = new Datenbank<BaustellenArtModel> ().Laden (Baustellenkontrolle.BaustellenArtID);
			}
			if (Baustellenkontrolle.BaustellenArt != null) {
				Baustellenkontrolle.BaustellenArt.Bezeichnung = Baustellenart;

			}
			Baustellenkontrolle.Baumassnahme = Baumassnahme;
			Baustellenkontrolle.Strasse = Strasse;
			Baustellenkontrolle.OrtName = Ort;

			Baustellenkontrolle.UnterschriftQSBild = PathQS;
			Baustellenkontrolle.UnterschriftAVBild = PathAV;
			if (Notizen != null) {
				Baustellenkontrolle.Notizen = Notizen.Length > maxLengthNotizen ? Notizen.Substring (0, maxLengthNotizen) : Notizen;
			}
			Baustellenkontrolle.PositiveAspekteErwaehnen = PositiveAspekteErwaehnen;
			if (PositiveAspekte != null) {
				Baustellenkontrolle.PositiveAspekte = PositiveAspekte.Length > maxLengthPostiveAspekte ? PositiveAspekte.Substring (0, maxLengthPostiveAspekte) : PositiveAspekte;
			}

			// Flag encoding: 1 means there is no signature path, and -1 means a signature file is
			// present.
			Baustellenkontrolle.UnterschriftQSFlag = (short)(string.IsNullOrWhiteSpace (Baustellenkontrolle.UnterschriftQSBild) ? 1 : -1);
			Baustellenkontrolle.UnterschriftAVFlag = (short)(string.IsNullOrWhiteSpace (Baustellenkontrolle.UnterschriftAVBild) ? 1 : -1);

			new Datenbank<KontrolleModel>()
				.HinzufügenOderErsetzen(Baustellenkontrolle, false);
		}

		/// <summary>
		/// Mirrors IstNichtUebertragen; the KontrolleStatus setter raises its change notification.
		/// </summary>
		public bool Edit {
			get { return IstNichtUebertragen; }
		}

		bool isTransferFailed;

		public bool IsTransferFailed {
			get { return isTransferFailed; }
			set { SetzeEigenschaft (ref isTransferFailed, value); }
		}

		bool isTransferInWork;

		public bool IsTransferInWork {
			get { return isTransferInWork; }
			set { SetzeEigenschaft (ref isTransferInWork, value); }
		}

		Command transferEmailCommand;

		// Der Kontrollbericht soll auch an den Auftraggeber gehen
		public Command TransferEmailCommand {
			// Created lazily on first access. It only stamps VersendetDatum with the current time
			// and updates the database row.
			get {
				return transferEmailCommand ?? (transferEmailCommand = new Command (() => {
					Baustellenkontrolle.VersendetDatum = DateTime.Now;
					dbKontrolle.Update (Baustellenkontrolle, false);
				}));
			}
		}

		public void CleanUpMessageCenter ()
		{
			// Removes this instance's subscriptions for both message names.
			MessagingCenter.Unsubscribe<ZusammenfassungViewModel> (this, "TranferConfirmPopUp");
			MessagingCenter.Unsubscribe<ZusammenfassungViewModel> (this, "CleanStart");
		}

		// Startet die Übertragung mit Plausibilitäts- und Versionsprüfung der Seite
		public void CleanStart ()
		{
			// Unsubscribes first, then calls the view's action sheet callback with the translated
			// "Yes", as if the user had confirmed. Nothing happens if the top page is not a
			// ZusammenfassungView.
			CleanUpMessageCenter ();
			var view = (Application.Current.MainPage as NavigationPage)?.CurrentPage as ZusammenfassungView;
			view?.TransferActionSheetCallBack (TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"));
		}

        /// <summary>
        /// Returns IsActive of the first label whose FieldLabelValue matches, or false when there
        /// is none. It depends on SetClientFieldLabels having loaded the labels.
        /// </summary>
        private bool IsClientLabelActive(string clientLabel)
        {
            ClientFieldLabelModel field = ClientFieldLabels.FirstOrDefault(e => e.FieldLabelValue == clientLabel);
            return (field != null ? field.IsActive : false);
        }
   }
}
