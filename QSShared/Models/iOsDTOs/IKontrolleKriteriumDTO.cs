/*
 * Defines one criterion within a section, with nullable flags, points, a date string and a note,
 * plus its attached files.
 */
using System.Collections.Generic;
using QSShared.Models.IosIntegration;

namespace QSShared.Models.iOsDTOs
{
    public interface IKontrolleKriteriumDTO
    {
        int BewertungsKriteriumID { get; set; }

        short? Pruefbar { get; set; }

        short? Maengel { get; set; }

        decimal? Punkte { get; set; }

        string MaengelDatum { get; set; }

        string Note { get; set; }

        List<IKontrolleKriteriumNoteFileDTO> Files { get; set; }
    }
}
