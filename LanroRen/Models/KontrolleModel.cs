/*
 * Central record of one Kontrolle, stored through SQLite-net. It holds foreign keys to
 * Auftraggeber, BaustellenArt, Firma, KontrollArt, Mitarbeiter, Ort and VerrechnungsPosition, plus
 * cascading lists of rubrics and contact links. KontrolleDatum is kept in UTC and shown in local
 * time. Computed properties turn stored values into UI state: Bild picks a status icon,
 * Kennzeichen a status label and LifeCycle a stage, reading Geprueft, Uebertragen, AnzahlMaengel,
 * Status, Uebertragungsstatus and the QS signature image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using LanroRen.Models.Base;
using SQLite;
using SQLiteNetExtensions.Attributes;
using IModel = QSShared.Interfaces.IModel;

namespace LanroRen.Models
{
    using QSShared.Models;

    public class KontrolleModel : BaseModel, IKontrolleModel
    {
        private DateTime _kontrolleDatum;

        private string _uebertragungsstatus;

        /// <summary>
        /// New instances start as NEW. Kennzeichen shows Uebertragungsstatus only while this is
        /// IN_TRANSFER or TRANSFER_FAILED.
        /// </summary>
        public string Status { get; set; } = "NEW";

        /// <summary>
        /// EinverstaendnisAV defaults to true for every newly constructed instance.
        /// </summary>
        public KontrolleModel() { EinverstaendnisAV = true; }



        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(AuftraggeberModel))]
        public int AuftraggeberID { get; set; }

        [ForeignKey(typeof(BaustellenArtModel))]
        public int BaustellenArtID { get; set; }

        [ForeignKey(typeof(FirmaModel))]
        public int FirmaID { get; set; }

        [ForeignKey(typeof(KontrollArtModel))]
        public int? KontrollArtID { get; set; }

        [ForeignKey(typeof(MitarbeiterModel))]
        public int MitarbeiterID { get; set; }

        [ForeignKey(typeof(OrtModel))]
        public int? OrtID { get; set; }

        public string OrtName { get; set; }

        public string OrtPlz { get; set; }

        [ForeignKey(typeof(VerrechnungsPositionModel))]
        public int? VerrechnungsPositionID { get; set; }
        public DateTime? AbschlussDatum { get; set; }

        /// <summary>
        /// SQLite-net does not store this list as a column; only KontrolleAnsprechpartner is
        /// persisted with cascade.
        /// </summary>
        [Ignore]
        public List<AnsprechpartnerModel> Ansprechpartner { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeDelete | CascadeOperation.CascadeInsert | CascadeOperation.CascadeRead | CascadeOperation.CascadeDelete)]
        public List<KontrolleAnsprechpartnerModel> KontrolleAnsprechpartner { get; set; }

        public string Arbeitsverantwortlicher { get; set; }

        [OneToOne]
        public AuftraggeberModel Auftraggeber { get; set; }

        public string AuftragsNummer { get; set; }

        public string Baumassnahme { get; set; }

        [ManyToOne]
        public BaustellenArtModel BaustellenArt { get; set; }

        public DateTime? EinspruchDatum { get; set; }

        [ManyToOne]
        public FirmaModel Firma { get; set; }

        public DateTime ImportDatum { get; set; }

        public string InterneBemerkung { get; set; }

        [ManyToOne]
        public KontrollArtModel KontrollArt { get; set; }

        /// <summary>
        /// The setter converts to UTC before storing in the backing field, and the getter converts
        /// back, so stored values are UTC while callers see local time.
        /// </summary>
        public DateTime KontrolleDatum
        {
            get
            {
                return _kontrolleDatum.ToLocalTime();
            }
            set
            {
                _kontrolleDatum = value.ToUniversalTime();
            }
        }

        public DateTime? KorrekturDatum { get; set; }

        public int? LeistungsnachweisNummer { get; set; }

        [ManyToOne]
        public MitarbeiterModel Mitarbeiter { get; set; }

        public int AnzahlMaengel { get; set; }

        /// <summary>
        /// Derived only from the stored count: an AnzahlMaengel above zero, such as 1, counts as
        /// defective, while zero or below does not.
        /// </summary>
        public bool HatMaengel => AnzahlMaengel > 0;

        public string Notizen { get; set; }

        [OneToOne]
        public OrtModel Ort { get; set; }

        public string PageAddress { get; set; }

        public string Strasse { get; set; }

        public string UnterschriftAVBild { get; set; }

        /// <summary>
        /// True only when UnterschriftAVFlag is exactly -1; null, 0 or any other value reads as
        /// false. UnterschriftQS follows the same rule.
        /// </summary>
        public bool UnterschriftAV => UnterschriftAVFlag == -1;

        public DateTime? UnterschriftAVDatum { get; set; }

        public short? UnterschriftAVFlag { get; set; }

        public string UnterschriftQSBild { get; set; }

        public bool UnterschriftQS => UnterschriftQSFlag == -1;

        public short? UnterschriftQSFlag { get; set; }

        [ManyToOne]
        public VerrechnungsPositionModel VerrechnungsPosition { get; set; }

        public DateTime? VersendetDatum { get; set; }

        /// <summary>
        /// Cascade flags carry these rubrics along in recursive insert, read and delete, and the
        /// rubrics' own cascade carries their criteria.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeDelete | CascadeOperation.CascadeInsert | CascadeOperation.CascadeRead | CascadeOperation.CascadeDelete)]
        public List<KontrolleRubrikModel> KontrollRubricken { get; set; }

        public bool Uebertragen { get; set; }

        public string KontrolleSicherungID { get; set; }

        public DateTime? SicherungZeitstempel { get; set; }

        public string PositiveAspekte { get; set; }

        public bool PositiveAspekteErwaehnen { get; set; }

        public bool EinverstaendnisAV { get; set; }

        /// <summary>
        /// Chooses the status icon in order. It is yellow if Geprueft is false or any rubric still
        /// has PruefFlag 0; a null rubric list skips that test. Otherwise the defect count picks
        /// red or green, dimmed when Uebertragen is set. Example: Geprueft true, every rubric
        /// flagged, not transferred and AnzahlMaengel 2 gives kontrolle_red.png.
        /// </summary>
        [Ignore]
        public string Bild
        {
            get
            {
                //safty net
                if (!Geprueft)
                    return "kontrolle_yellow.png";

                // if the rubric array has missing uupdate, Rubric has not been finished.
                if (KontrollRubricken?.Any(x => x.PruefFlag == 0) == true)
                {
                    //rubric has missing data. 
                    return "kontrolle_yellow.png";
                }
                if (Uebertragen)
                {
                    if (AnzahlMaengel > 0)
                        return "kontrolle_red_dimmed.png";
                    return "kontrolle_green_dimmed.png";
                }
                if (AnzahlMaengel > 0)
                    return "kontrolle_red.png";
                return "kontrolle_green.png";
            }
        }

        /// <summary>
        /// The setter notifies through the base class's OnPropertyChanged under this property's
        /// name.
        /// </summary>
        public string Uebertragungsstatus
        {
            get => _uebertragungsstatus;
            set { _uebertragungsstatus = value; OnPropertyChanged(nameof(Uebertragungsstatus)); }
        }

        /// <summary>
        /// Chooses the label by priority. A transferred Kontrolle shows PageAddress. Otherwise a
        /// non-blank Uebertragungsstatus is shown while Status is IN_TRANSFER or TRANSFER_FAILED.
        /// Otherwise the backup timestamp is shown as day/month/four-digit year with 24-hour time,
        /// where the slash follows the current culture's date separator. Failing all of these, it
        /// shows "-".
        /// </summary>
        [Ignore]
        public string Kennzeichen
        {
            get
            {
                if (Uebertragen) return PageAddress;
                if (!string.IsNullOrWhiteSpace(Uebertragungsstatus))
                {
                    if (Status == "IN_TRANSFER" || Status == "TRANSFER_FAILED")
                        return Uebertragungsstatus;
                }
                if (SicherungZeitstempel.HasValue)
                    return $"{SicherungZeitstempel.Value:d/M/yyyy HH:mm}";
                return "-";
            }
        }

        public double TransferStateInPersent { get; set; }

        /// <summary>
        /// Joins the Auftraggeber and BaustellenArt labels with ", " only when both objects are
        /// present. With one missing, the other stands alone; with both missing, the result is an
        /// empty string.
        /// </summary>
        [Ignore]
        public string KontrolleInfo
        {
            get
            {
                return this.Auftraggeber?.Bezeichnung + (this.Auftraggeber != null && this.BaustellenArt != null ? ", " : "")
                    + this.BaustellenArt?.Bezeichnung;
            }
            private set { } //Nötig, da das Objekt sonst schreibgeschützt wäre und keiner schreib Zugriff möglich wäre.
        }

        /// <summary>
        /// Not serialized to JSON; Bild treats false as unfinished and shows the yellow icon.
        /// </summary>
        [JsonIgnore]
        public bool Geprueft { get; set; }

        public string AllgemeineNotizen { get; set; }

        /// <summary>
        /// Stage from the transfer flag and the QS signature image: a Kontrolle not yet transferred
        /// is New, one transferred without a QS image is Transferred_Server, and one transferred
        /// with a QS image is Transferred_Local.
        /// </summary>
        [JsonIgnore]
        public KontrolleModelLifeCycle LifeCycle
        {
            get
            {
                if (!this.Uebertragen)
                    return KontrolleModelLifeCycle.New;
                else if (this.Uebertragen && string.IsNullOrWhiteSpace(this.UnterschriftQSBild))
                    return KontrolleModelLifeCycle.Transferred_Server;
                else if (!string.IsNullOrWhiteSpace(this.UnterschriftQSBild))
                    return KontrolleModelLifeCycle.Transferred_Local;
                else
                    return KontrolleModelLifeCycle.Other;
            }
            private set { }
        }

        public string Platform { get; set; }

        public string AppVersion { get; set; }

        #region Clone methods

        /// <summary>
        /// MemberwiseClone copies field values only. The clone therefore shares KontrollRubricken,
        /// the other lists and all navigation objects with the original, and editing a shared list
        /// changes both.
        /// </summary>
        public KontrolleModel ShallowClone()
        {
            return (KontrolleModel)this.MemberwiseClone();
        }

        #endregion Clone methods
    }
}
