/*
 * Declares a settings record of four strings: UserName, Passwort, WebserviceURL and Sprache.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface ISettings : IModel
    {
        int ID { get; set; }
        string UserName { get; set; }
        string Passwort { get; set; }
        string WebserviceURL { get; set; }
        string Sprache { get; set; }
    }
}
