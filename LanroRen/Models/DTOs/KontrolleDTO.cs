/*
 * Turns a KontrolleModel and its child records into the IKontrolleDTO shape. The constructor
 * copies scalar fields, writes dates as strings in a fixed format, and reduces the signature flags
 * to -1 or 1. Contact persons and rubrics come from the model's in-memory lists when those are
 * set, otherwise from the local Datenbank filtered by the model's ID. Each rubric DTO builds its
 * criteria, and each criterion its note files, the same way, so one constructor call can trigger
 * database queries at several levels.
 */
using System.Collections.Generic;
using System.Linq;
using QSShared.Models.iOsDTOs;

namespace LanroRen.Models.DTOs
{
	public class KontrolleDTO : IKontrolleDTO
	{
		/// <summary>
		/// The pattern uses a 24-hour clock and carries no time zone.
		/// </summary>
		private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

		public KontrolleDTO(KontrolleModel model)
		{
			Arbeitsverantwortlicher = model.Arbeitsverantwortlicher;
			AuftragsNummer = model.AuftragsNummer;

			AuftraggeberID = model.AuftraggeberID;

			Baumassnahme = model.Baumassnahme;
			BaustellenArtID = model.BaustellenArtID;
			// Model and DTO names differ here: InterneBemerkung maps to BemerkungIntern, and
			// further down Notizen maps to BemerkungExtern.
			BemerkungIntern = model.InterneBemerkung;

			FirmaID = model.FirmaID;
			KontrollArtID = model.KontrollArtID;
			Datum = model.KontrolleDatum.ToString(DATE_FORMAT);
			MitarbeiterID = model.MitarbeiterID;

			OrtID = model.OrtID;
			OrtName = model.OrtName;
			OrtPlz = model.OrtPlz;
			Strasse = model.Strasse;
			// A missing signature date stays null instead of becoming a formatted string.
			UnterschriftAVDatum = model.UnterschriftAVDatum != null ? model.UnterschriftAVDatum.Value.ToString(DATE_FORMAT) : null;
			// -1 is kept and any other value becomes 1, so 0 and 5 both become 1, while null stays
			// null; UnterschriftQSFlag below uses the same rule.
			UnterschriftAVFlag = model.UnterschriftAVFlag != null ? (short)(model.UnterschriftAVFlag.Value == -1 ? -1 : 1) : (short?)null;
			UnterschriftQSFlag = model.UnterschriftQSFlag != null ? (short)(model.UnterschriftQSFlag.Value == -1 ? -1 : 1) : (short?)null;
			VerrechnungsPositionID = model.VerrechnungsPositionID;

			// A non-null but empty list produces an empty Ansprechpartner list and skips the
			// database lookup.
			if(model.KontrolleAnsprechpartner!=null)
			{
				Ansprechpartner = new List<IKontrolleAnsprechpartnerDTO>();

				foreach (var kontrolleAnsprechpartner in model.KontrolleAnsprechpartner)
				{
					Ansprechpartner.Add(new KontrolleAnsprechpartnerDTO(kontrolleAnsprechpartner));
				}
			}
			else
			{
				// The fallback reads the stored contact-person links whose KontrolleID equals this
				// model's ID.
				var kontrolleAnsprechpartner = new Data.Datenbank<KontrolleAnsprechpartnerModel>().Laden(ka => ka.KontrolleID == model.ID).ToList();
				if(kontrolleAnsprechpartner != null)
				{
					Ansprechpartner = new List<IKontrolleAnsprechpartnerDTO>();

					foreach (var item in kontrolleAnsprechpartner)
					{
						Ansprechpartner.Add(new KontrolleAnsprechpartnerDTO(item));
					}
				}
			}

			if (model.KontrollRubricken != null)
			{
				Rubriken = new List<IKontrolleRubrikDTO>();

				foreach (var kontrollRubrik in model.KontrollRubricken)
				{
					Rubriken.Add(new KontrolleRubrikDTO(kontrollRubrik));
				}
			}
			else
			{
				// Unlike the other lookups, this query result is not turned into a list first; it
				// is enumerated once by the loop below.
				var rubriken = new Data.Datenbank<KontrolleRubrikModel>().Laden(kr => kr.KontrolleID == model.ID);
				if(rubriken != null)
				{
					Rubriken = new List<IKontrolleRubrikDTO>();

					foreach (var item in rubriken)
					{
						Rubriken.Add(new KontrolleRubrikDTO(item));
					}
				}
			}
			BemerkungExtern = model.Notizen;
			// ScreenShotDatum is always sent as null.
			ScreenShotDatum = null;
			PositiveAspekteErwaehnen = model.PositiveAspekteErwaehnen;
			PositiveAspekte = model.PositiveAspekte;
			EinverstaendnisAV = model.EinverstaendnisAV;
			Status = model.Status;
			Platform = model.Platform;
			AppVersion = model.AppVersion;
		}

		public string Arbeitsverantwortlicher { get; set; }
		public int? AuftraggeberID { get; set; }
		public string AuftragsNummer { get; set; }
		public string Baumassnahme { get; set; }
		public int? BaustellenArtID { get; set; }
		public string BemerkungExtern { get; set; }
		public string BemerkungIntern { get; set; }
		public string Datum { get; set; }
		public int? FirmaID { get; set; }
		public int? KontrollArtID { get; set; }
		public int? MitarbeiterID { get; set; }
		public string ScreenShotDatum { get; set; }
		public string Strasse { get; set; }
		public short? UnterschriftAVFlag { get; set; }
		public string UnterschriftAVDatum { get; set; }
		public short? UnterschriftQSFlag { get; set; }
		public int? OrtID { get; set; }
		public string OrtName { get; set; }
		public string OrtPlz { get; set; }
		public int? VerrechnungsPositionID { get; set; }
		public List<IKontrolleAnsprechpartnerDTO> Ansprechpartner { get; set; }
		public List<IKontrolleRubrikDTO> Rubriken { get; set; }
		public string PositiveAspekte { get; set; }
		public bool PositiveAspekteErwaehnen { get; set; }
		public bool EinverstaendnisAV { get; set; }
		public string Status { get; set; }
		public string Platform { get; set; }
		public string AppVersion { get; set; }
	}
}
