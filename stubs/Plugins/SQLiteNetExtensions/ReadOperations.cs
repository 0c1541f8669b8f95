// Stand-in for SQLiteNetExtensions: reading objects with their related objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// Loads all rows (matching the filter) and fills every relationship property of them. With <paramref name="recursive"/>
        /// the related objects of CascadeRead relationships get their CascadeRead relationships filled too, and so on.
        /// </summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false)
            where T : new()
        {
            var query = conn.Table<T>();
            var elements = (filter == null ? query : query.Where(filter)).ToList();
            var geladen = new Dictionary<string, object>();

            foreach (var element in elements)
            {
                LadeKinder(conn, element, false, recursive, geladen);
            }
            return elements;
        }

        private static string Schluessel(Type type, object pk)
        {
            return type.FullName + "#" + pk;
        }

        private static void LadeKinder(SQLiteConnection conn, object element, bool nurCascadeRead, bool recursive, Dictionary<string, object> geladen)
        {
            var pk = Relationships.PrimaryKey(conn, element);
            if (pk != null)
                geladen[Schluessel(element.GetType(), pk)] = element;

            foreach (var property in Relationships.Of(element.GetType()))
            {
                var attribute = Relationships.Attribute(property);
                if (nurCascadeRead && !attribute.IsCascadeRead)
                    continue;

                bool tiefer = recursive && attribute.IsCascadeRead;
                if (attribute is OneToManyAttribute)
                    LadeOneToMany(conn, element, property, tiefer, geladen);
                else
                    LadeToOne(conn, element, property, tiefer, geladen);
            }
        }

        private static object Einzeln(SQLiteConnection conn, Type type, object row, bool tiefer, Dictionary<string, object> geladen)
        {
            var key = Schluessel(type, Relationships.PrimaryKey(conn, row));
            if (geladen.TryGetValue(key, out var vorhanden))
                return vorhanden;

            if (tiefer)
                LadeKinder(conn, row, true, true, geladen);
            return row;
        }

        private static void LadeOneToMany(SQLiteConnection conn, object element, PropertyInfo property, bool tiefer, Dictionary<string, object> geladen)
        {
            var ownerType = element.GetType();
            var childType = Relationships.EntityType(property);
            var fk = Relationships.ForeignKey(childType, ownerType, Relationships.Attribute(property).InverseForeignKey);
            var pk = Relationships.PrimaryKey(conn, element);
            if (fk == null || pk == null)
                return;

            var mapping = conn.GetMapping(childType);
            var rows = conn.Query(mapping,
                $"SELECT * FROM [{mapping.TableName}] WHERE [{Relationships.Column(conn, childType, fk)}] = ?", pk);

            var inverse = Relationships.Inverse(property, ownerType, childType);
            var list = Relationships.NewList(property, childType);
            foreach (var row in rows)
            {
                var child = Einzeln(conn, childType, row, tiefer, geladen);
                inverse?.SetValue(child, element);
                list.Add(child);
            }
            property.SetValue(element, Relationships.AsPropertyValue(property, childType, list));
        }

        private static void LadeToOne(SQLiteConnection conn, object element, PropertyInfo property, bool tiefer, Dictionary<string, object> geladen)
        {
            var ownerType = element.GetType();
            var targetType = property.PropertyType;
            var attribute = Relationships.Attribute(property);
            var mapping = conn.GetMapping(targetType);
            object value = null;

            var fk = Relationships.ForeignKey(ownerType, targetType, attribute.ForeignKey);
            if (fk != null)
            {
                var fkValue = fk.GetValue(element);
                if (fkValue != null)
                {
                    var key = Schluessel(targetType, fkValue);
                    if (!geladen.TryGetValue(key, out value))
                    {
                        value = conn.Find(fkValue, mapping);
                        if (value != null)
                            value = Einzeln(conn, targetType, value, tiefer, geladen);
                    }
                }
            }
            else if (attribute is OneToOneAttribute)
            {
                // The foreign key is on the other side.
                var inverseFk = Relationships.ForeignKey(targetType, ownerType, null);
                var pk = Relationships.PrimaryKey(conn, element);
                if (inverseFk != null && pk != null)
                {
                    var row = conn.Query(mapping,
                        $"SELECT * FROM [{mapping.TableName}] WHERE [{Relationships.Column(conn, targetType, inverseFk)}] = ? LIMIT 1", pk).FirstOrDefault();
                    if (row != null)
                        value = Einzeln(conn, targetType, row, tiefer, geladen);
                }
            }

            if (value != null && attribute is OneToOneAttribute)
                Relationships.Inverse(property, ownerType, targetType)?.SetValue(value, element);

            property.SetValue(element, value);
        }
    }
}
