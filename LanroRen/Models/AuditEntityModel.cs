/*
 * Pairs a table name with an entity name and has no logic.
 */
using QSShared.Models;

namespace LanroRen.Models
{
    public class AuditEntityModel : IAuditEntityModel
    {
        public string TableName { get; set; }

        public string EntityName { get; set; }
    }
}
