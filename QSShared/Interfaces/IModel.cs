/*
 * Declares the read-write int ID that many record interfaces in QSShared.Models inherit.
 */
namespace QSShared.Interfaces
{
    public interface IModel
    {
        int ID { get; set; }
    }
}
