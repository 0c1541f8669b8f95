/*
 * Has the same members as IBewertungsGruppeModel but does not inherit IModel.
 */
namespace QSShared.Models.iOsDTOs
{
    public interface IBewertungsGruppeDTO
    {
        int ID { get; set; }
        string Bezeichnung { get; set; }
        short Nummer { get; set; }
    }
}
