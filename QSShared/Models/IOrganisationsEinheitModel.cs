/*
 * Declares an OrganisationsEinheit with a FachbereichID, Bezeichnung, Kuerzel and a required
 * SachgebietsLeiterID.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IOrganisationsEinheitModel : IModel
    {
        int ID { get; set; }
        int FachbereichID { get; set; }
        string Bezeichnung { get; set; }
        string Kuerzel { get; set; }
        int SachgebietsLeiterID { get; set; }
    }
}
