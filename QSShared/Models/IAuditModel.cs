/*
 * Declares one audit row: the Table, RowId and Column that changed, old and new values, a
 * single-char Action, and the user, host and date.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IAuditModel : IModel
    {
        int ID { get; set; }
        string Table { get; set; }
        int RowId { get; set; }
        char Action { get; set; }
        string Column { get; set; }
        /// <summary>
        /// OldValue and NewValue are strings, so column values of any type are held as text.
        /// </summary>
        string OldValue { get; set; }
        string NewValue { get; set; }
        string UserName { get; set; }
        string HostName { get; set; }
        DateTime Date { get; set; }
    }
}
