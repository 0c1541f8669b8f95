/*
 * Declares a module with a Name and a Description.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IModulesModel : IModel
    {
        int ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
    }
}
