/*
 * Carries the single File string copied from a KontrolleKriteriumNoteFileModel.
 */
using QSShared.Models.IosIntegration;

namespace LanroRen.Models.DTOs
{	
	public class KontrolleKriteriumNoteFileDTO : IKontrolleKriteriumNoteFileDTO
	{			
		public string File { get; set; }

        public KontrolleKriteriumNoteFileDTO(KontrolleKriteriumNoteFileModel model)
        {
			File = model.File;
        }
    }
}
