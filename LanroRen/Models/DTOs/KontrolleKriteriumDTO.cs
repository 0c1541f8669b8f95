/*
 * Converts a KontrolleKriteriumModel into IKontrolleKriteriumDTO form, inverting the flag encoding
 * and attaching note files. The note files come from the model's list when it is set, otherwise
 * from the local database, matched on this criterion's ID.
 */
using System.Collections.Generic;
using System.Linq;
using QSShared.Models.iOsDTOs;
using QSShared.Models.IosIntegration;

namespace LanroRen.Models.DTOs
{
	public class KontrolleKriteriumDTO : IKontrolleKriteriumDTO
    {
        const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
        public KontrolleKriteriumDTO(KontrolleKriteriumModel model)
        {
            BewertungsKriteriumID = model.BewertungsKriteriumID;
            // A missing defect date stays null instead of becoming a formatted string.
            MaengelDatum = model.MaengelDatum.HasValue ? model.MaengelDatum.Value.ToString(DATE_FORMAT) : null;

            // A flag of 1 becomes -1, and anything else, including 0 or null, becomes 1, so
            // Maengel and Pruefbar are never null despite their nullable type.
            Maengel = (short?)(model.MaengelFlag == 1 ? -1 : 1);
			Pruefbar = (short?)(model.PruefFlag == 1 ? -1 : 1);

			// Points are kept only for defects: MaengelFlag 1 gives Maengel -1 and keeps Punkte,
			// while any other flag sends null.
			Punkte = Maengel == -1 ? model.Punkte : null;

			Note = model.Note;

			if(model.KontrolleKriteriumNoteFiles != null)
			{
				Files = new List<IKontrolleKriteriumNoteFileDTO>();

				foreach (var item in model.KontrolleKriteriumNoteFiles)
				{
					Files.Add(new KontrolleKriteriumNoteFileDTO(item));
				}
			}
			else
			{
				var files = new Data.Datenbank<KontrolleKriteriumNoteFileModel>().Laden(nf => nf.KontrolleKriteriumID == model.ID).ToList();
				if (files != null)
				{
					Files = new List<IKontrolleKriteriumNoteFileDTO>();

					foreach (var item in files)
					{
						Files.Add(new KontrolleKriteriumNoteFileDTO(item));
					}
				}
			}
        }

        public int BewertungsKriteriumID { get; set; }

        public short? Pruefbar { get; set; }
        public short? Maengel { get; set; }
        public decimal? Punkte { get; set; }
        public string MaengelDatum { get; set; }
        public string Note { get; set; }

		public List<IKontrolleKriteriumNoteFileDTO> Files { get; set; }
    }
}
