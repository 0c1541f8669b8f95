/*
 * Defines one section, with a nullable ID, nullable flags and its list of criteria.
 */
using System.Collections.Generic;

namespace QSShared.Models.iOsDTOs
{
    public interface IKontrolleRubrikDTO
    {
        int? BewertungsRubrikID { get; set; }

        short? Pruefbar { get; set; }

        short? Abgeschlossen { get; set; }

        List<IKontrolleKriteriumDTO> Kriterien { get; set; }
    }
}
