// Stand-in for SQLiteNetExtensions: writing objects with their related objects, and deleting by ids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class WriteOperations
    {
        public static void InsertWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.RunInTransaction(() => Einfuegen(conn, element, false, recursive, new HashSet<object>()));
        }

        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.RunInTransaction(() => Einfuegen(conn, element, true, recursive, new HashSet<object>()));
        }

        public static void InsertAllWithChildren(this SQLiteConnection conn, IEnumerable elements, bool recursive = false)
        {
            conn.RunInTransaction(() => AlleEinfuegen(conn, elements, false, recursive, new HashSet<object>()));
        }

        public static void InsertOrReplaceAllWithChildren(this SQLiteConnection conn, IEnumerable elements, bool recursive = false)
        {
            conn.RunInTransaction(() => AlleEinfuegen(conn, elements, true, recursive, new HashSet<object>()));
        }

        /// <summary>Updates the row and the foreign keys of its relationships (the owner's keys and the children's inverse keys).</summary>
        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            conn.RunInTransaction(() => Aktualisieren(conn, element));
        }

        public static void DeleteAllIds<T>(this SQLiteConnection conn, IEnumerable<object> primaryKeyValues)
        {
            var mapping = conn.GetMapping(typeof(T));
            var ids = primaryKeyValues?.ToList() ?? new List<object>();
            for (int i = 0; i < ids.Count; i += 500)
            {
                var teil = ids.Skip(i).Take(500).ToArray();
                conn.Execute($"DELETE FROM [{mapping.TableName}] WHERE [{mapping.PK.Name}] IN ({string.Join(",", teil.Select(_ => "?"))})", teil);
            }
        }

        private static void AlleEinfuegen(SQLiteConnection conn, IEnumerable elements, bool ersetzen, bool recursive, HashSet<object> erledigt)
        {
            if (elements == null)
                return;
            foreach (var element in elements)
                Einfuegen(conn, element, ersetzen, recursive, erledigt);
        }

        private static void Einfuegen(SQLiteConnection conn, object element, bool ersetzen, bool recursive, HashSet<object> erledigt)
        {
            if (element == null || !erledigt.Add(element))
                return;

            if (ersetzen)
                conn.InsertOrReplace(element, element.GetType());
            else
                conn.Insert(element, element.GetType());

            if (recursive)
            {
                foreach (var property in Relationships.Of(element.GetType()).Where(p => Relationships.Attribute(p).IsCascadeInsert))
                {
                    var value = property.GetValue(element);
                    if (Relationships.Attribute(property) is OneToManyAttribute)
                        AlleEinfuegen(conn, value as IEnumerable, ersetzen, recursive, erledigt);
                    else
                        Einfuegen(conn, value, ersetzen, recursive, erledigt);
                }
            }

            Aktualisieren(conn, element);
        }

        private static void Aktualisieren(SQLiteConnection conn, object element)
        {
            var type = element.GetType();

            // Foreign keys held by the element itself.
            foreach (var property in Relationships.Of(type).Where(p => !(Relationships.Attribute(p) is OneToManyAttribute)))
            {
                var fk = Relationships.ForeignKey(type, property.PropertyType, Relationships.Attribute(property).ForeignKey);
                var related = property.GetValue(element);
                if (fk != null && related != null)
                    fk.SetValue(element, Relationships.PrimaryKey(conn, related));
            }
            conn.Update(element, type);

            // Foreign keys held by the related objects.
            var pk = Relationships.PrimaryKey(conn, element);
            // Many-to-many properties are skipped here, so this stub writes no rows to an
            // intermediate table, unlike SQLiteNetExtensions, which inserts and removes them.
            foreach (var property in Relationships.Of(type))
            {
                var attribute = Relationships.Attribute(property);
                var value = property.GetValue(element);
                if (value == null || attribute.ReadOnly)
                    continue;

                var targetType = Relationships.EntityType(property);
                // In this stub a child that is no longer in the list keeps its old foreign key,
                // unlike SQLiteNetExtensions, which sets that key to NULL for rows no longer in
                // the list.
                if (attribute is OneToManyAttribute)
                {
                    var inverseFk = Relationships.ForeignKey(targetType, type, attribute.InverseForeignKey);
                    foreach (var child in (IEnumerable)value)
                        SetzeFremdschluessel(conn, child, inverseFk, pk);
                }
                else if (attribute is OneToOneAttribute && Relationships.ForeignKey(type, targetType, attribute.ForeignKey) == null)
                {
                    SetzeFremdschluessel(conn, value, Relationships.ForeignKey(targetType, type, null), pk);
                }
            }
        }

        private static void SetzeFremdschluessel(SQLiteConnection conn, object child, PropertyInfo fk, object pk)
        {
            if (child == null || fk == null)
                return;

            fk.SetValue(child, pk);
            var mapping = conn.GetMapping(child.GetType());
            conn.Execute($"UPDATE [{mapping.TableName}] SET [{Relationships.Column(conn, child.GetType(), fk)}] = ? WHERE [{mapping.PK.Name}] = ?",
                pk, mapping.PK.GetValue(child));
        }
    }
}
