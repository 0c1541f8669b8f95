/*
 * Declares a Kontrolle record: Auftraggeber, BaustellenArt, Firma and Mitarbeiter ids, optional
 * KontrollArt, Ort and VerrechnungsPosition ids, dates for each stage, free text fields, a Maengel
 * count and signature state. ID comes from IModel alone.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IKontrolleModel : IModel
    {
        int AuftraggeberID { get; set; }

        int BaustellenArtID { get; set; }

        int FirmaID { get; set; }

        int? KontrollArtID { get; set; }

        int MitarbeiterID { get; set; }

        /// <summary>
        /// OrtID is optional, while OrtName and OrtPlz sit beside it as plain strings.
        /// </summary>
        int? OrtID { get; set; }

        string OrtName { get; set; }

        string OrtPlz { get; set; }

        int? VerrechnungsPositionID { get; set; }

        DateTime? AbschlussDatum { get; set; }

        string Arbeitsverantwortlicher { get; set; }

        string AuftragsNummer { get; set; }

        string Baumassnahme { get; set; }

        DateTime? EinspruchDatum { get; set; }

        /// <summary>
        /// ImportDatum and KontrolleDatum are required; every other date on this contract is
        /// nullable.
        /// </summary>
        DateTime ImportDatum { get; set; }

        string InterneBemerkung { get; set; }

        DateTime KontrolleDatum { get; set; }

        DateTime? KorrekturDatum { get; set; }

        int? LeistungsnachweisNummer { get; set; }

        int AnzahlMaengel { get; set; }

        /// <summary>
        /// HatMaengel is get-only, so implementers derive it; the interface does not tie it to
        /// AnzahlMaengel.
        /// </summary>
        bool HatMaengel { get; }

        string Notizen { get; set; }

        string PageAddress { get; set; }

        string Strasse { get; set; }

        /// <summary>
        /// UnterschriftAV and UnterschriftQS are get-only bools beside nullable short flags; how
        /// each bool follows from its flag is left to the implementer.
        /// </summary>
        bool UnterschriftAV { get; }

        DateTime? UnterschriftAVDatum { get; set; }

        short? UnterschriftAVFlag { get; set; }

        bool UnterschriftQS { get; }

        short? UnterschriftQSFlag { get; set; }

        DateTime? VersendetDatum { get; set; }
    }
}
