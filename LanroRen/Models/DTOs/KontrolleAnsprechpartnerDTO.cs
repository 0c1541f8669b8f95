/*
 * Copies the three identifier fields of a KontrolleAnsprechpartnerModel into the DTO. A null model
 * throws a NullReferenceException in the constructor.
 */
using QSShared.Models.iOsDTOs;

namespace LanroRen.Models.DTOs
{
	public class KontrolleAnsprechpartnerDTO : IKontrolleAnsprechpartnerDTO
	{
		public int ID { get; set; }
		public int AnsprechpartnerID { get; set; }
		public int KontrolleID { get; set; }

        public KontrolleAnsprechpartnerDTO(KontrolleAnsprechpartnerModel model)
        {
			ID = model.ID;
			AnsprechpartnerID = model.AnsprechpartnerID;
			KontrolleID = model.KontrolleID;
        }
    }
}
