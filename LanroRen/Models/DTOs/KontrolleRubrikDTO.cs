/*
 * Converts a KontrolleRubrikModel into IKontrolleRubrikDTO form together with its criteria. When
 * the model carries no criteria list, they are loaded from the local database by this rubric's ID.
 * Abgeschlossen and Pruefbar are both derived from PruefFlag, and Pruefbar is then set to 0 if any
 * criterion reports a defect.
 */
using System.Collections.Generic;
using System.Linq;
using QSShared.Models.iOsDTOs;

namespace LanroRen.Models.DTOs
{
	public class KontrolleRubrikDTO : IKontrolleRubrikDTO
    {
        public KontrolleRubrikDTO(KontrolleRubrikModel model)
        {
            BewertungsRubrikID = model.BewertungsRubrikID;
            // Both values come from PruefFlag: 1 gives -1, and any other value gives 1.
            Abgeschlossen = (short?)(model.PruefFlag == 1 ? -1 : 1);
            Pruefbar = (short?)(model.PruefFlag == 1 ? -1 : 1);

            if (model.KontrollKriterien != null)
            {
				Kriterien = new List<IKontrolleKriteriumDTO>();

                foreach (var kontrollKriterium in model.KontrollKriterien)
                {
                    Kriterien.Add(new KontrolleKriteriumDTO(kontrollKriterium));
                }
			}
            else
            {
				var kriterien = new Data.Datenbank<KontrolleKriteriumModel>().Laden(kr => kr.KontrolleRubrikID == model.ID).ToList();
                if(kriterien!=null)
                {
					Kriterien = new List<IKontrolleKriteriumDTO>();

                    foreach (var item in kriterien)
                    {
                        Kriterien.Add(new KontrolleKriteriumDTO(item));
                    }
                }
            }

            // For example, PruefFlag 1 with criteria whose Maengel values are 1 and -1 turns
            // Pruefbar from -1 into 0; the break stops at the first defect.
            foreach (var kriterium in Kriterien)
            {
				if(kriterium.Maengel == -1)
                {
                    Pruefbar = 0;
                    break;
                }
            }
        }

        public int? BewertungsRubrikID { get; set; }

        public short? Pruefbar { get; set; }
        public short? Abgeschlossen { get; set; }
        public List<IKontrolleKriteriumDTO> Kriterien { get; set; }
    }
}
