/*
 * Describes a language by LanguageID, Name, Abbr and Culture; it has no IModel ID.
 */
namespace QSShared.Models
{
    public interface ILanguageModel
    {
        int LanguageID { get; set; }
        string Name { get; set; }
        string Abbr { get; set; } 
        string Culture { get; set; }
    }
}
