/*
 * Declares a link with Name, Target and Href strings, an int SequenceNumber and a required
 * ClientID.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface ILinkModel : IModel
    {
        int ID { get; set; }
        string Name { get; set; }
        string Target { get; set; }
        string Href { get; set; }
        int SequenceNumber { get; set; }
        int ClientID { get; set; }
    }
}
