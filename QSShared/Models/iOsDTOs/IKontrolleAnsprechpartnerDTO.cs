/*
 * Contract for a contact entry, carrying only a non-nullable integer ID.
 */
namespace QSShared.Models.iOsDTOs
{
    public interface IKontrolleAnsprechpartnerDTO
    {
        int AnsprechpartnerID { get; set; }
    }
}
