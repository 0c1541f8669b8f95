/*
 * Link row that ties an Auftraggeber to a module by their two IDs. It has no navigation
 * properties, so both IDs must be resolved by separate lookups.
 */
using QSShared.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;
using LanroRen.Models.Base;

namespace LanroRen.Models
{
    public class AuftraggeberModulesModel : BaseModel, IAuftraggeberModulesModel
    {
        [PrimaryKey]
        public int ID { get; set; }

        [ForeignKey(typeof(AuftraggeberModel))]
        public int AuftraggeberID { get; set; }

        [ForeignKey(typeof(ModulesModel))]
        public int ModuleID { get; set; }
    }
}
