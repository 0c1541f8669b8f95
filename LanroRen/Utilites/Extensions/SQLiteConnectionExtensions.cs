/*
 * Adds InsertOrReplaceAll to a sqlite-net connection. It inserts each object with an OR REPLACE
 * clause and returns the summed count reported by each insert, optionally running all inserts
 * inside one transaction.
 */
using SQLite;
using System.Collections;

namespace LanroRen.Utilites.Extensions
{
    public static class SQLiteConnectionExtensions
    {
        public static int InsertOrReplaceAll(this SQLiteConnection connection, IEnumerable objects, bool runInTransaction = true)
        {
            var c = 0;
            // A null sequence returns 0 without touching the connection.
            if (objects == null)
                return c;

            if (runInTransaction == true)
            {
                connection.RunInTransaction(() =>
                {
                    foreach (var r in objects)
                        c += connection.Insert(r, "OR REPLACE",Orm.GetType(r));
                });
            }
            else
            {
                foreach (var r in objects)
                    c += connection.Insert(r, "OR REPLACE", Orm.GetType(r));
            }
            return c;
        }
    }
}
