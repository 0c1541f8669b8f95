/*
 * Pairs a table name with an entity name; it carries no ID and does not inherit IModel.
 */
namespace QSShared.Models
{
    public interface IAuditEntityModel
    {
        string TableName { get; set; }
        string EntityName { get; set; }
    }
}
