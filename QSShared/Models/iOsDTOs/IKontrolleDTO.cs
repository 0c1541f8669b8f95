/*
 * Defines the root of a nested record: flat header fields plus lists of contact entries and of
 * sections, where sections hold criteria and criteria hold files.
 */
using System.Collections.Generic;
using QSShared.Models.IosIntegration;

namespace QSShared.Models.iOsDTOs
{
    public interface IKontrolleDTO
    {
        string Arbeitsverantwortlicher { get; set; }

        int? AuftraggeberID { get; set; }

        string AuftragsNummer { get; set; }

        string Baumassnahme { get; set; }

        int? BaustellenArtID { get; set; }

        string BemerkungExtern { get; set; }

        string BemerkungIntern { get; set; }

        /// <summary>
        /// Dates here are strings, not DateTime, so their format is set by whoever fills them.
        /// </summary>
        string Datum { get; set; }

        int? FirmaID { get; set; }

        int? KontrollArtID { get; set; }

        int? MitarbeiterID { get; set; }

        string ScreenShotDatum { get; set; }

        string Strasse { get; set; }

        /// <summary>
        /// Flags are nullable shorts, so unlike the bools below they can be absent.
        /// </summary>
        short? UnterschriftAVFlag { get; set; }

        string UnterschriftAVDatum { get; set; }

        short? UnterschriftQSFlag { get; set; }

        int? OrtID { get; set; }

        string OrtName { get; set; }

        string OrtPlz { get; set; }

        int? VerrechnungsPositionID { get; set; }

        List<IKontrolleAnsprechpartnerDTO> Ansprechpartner { get; set; }

        List<IKontrolleRubrikDTO> Rubriken { get; set; }

        string PositiveAspekte { get; set; }

        bool PositiveAspekteErwaehnen { get; set; }

        bool EinverstaendnisAV { get; set; }
    }
}
