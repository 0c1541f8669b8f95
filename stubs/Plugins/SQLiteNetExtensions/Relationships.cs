// Stand-in for SQLiteNetExtensions: finding relationship properties and their foreign keys.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    internal static class Relationships
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> cache = new ConcurrentDictionary<Type, PropertyInfo[]>();

        public static PropertyInfo[] Of(Type type)
        {
            return cache.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<RelationshipAttribute>(true) != null)
                .ToArray());
        }

        public static RelationshipAttribute Attribute(PropertyInfo property)
        {
            return property.GetCustomAttribute<RelationshipAttribute>(true);
        }

        /// <summary>The element type of a to-many property (List&lt;T&gt;, T[]), or the property type itself.</summary>
        public static Type EntityType(PropertyInfo property)
        {
            var type = property.PropertyType;
            if (type.IsArray)
                return type.GetElementType();
            if (type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
                return type.GetGenericArguments()[0];
            return type;
        }

        /// <summary>The property of <paramref name="owner"/> named <paramref name="name"/>, or the first one marked [ForeignKey(typeof(target))].</summary>
        public static PropertyInfo ForeignKey(Type owner, Type target, string name)
        {
            if (!string.IsNullOrEmpty(name))
                return owner.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);

            // Only the given name or a [ForeignKey] attribute is searched here;
            // SQLiteNetExtensions also falls back to conventionally named key properties, which
            // this stub never finds.
            return owner.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType?.IsAssignableFrom(target) == true);
        }

        /// <summary>The relationship property on <paramref name="target"/> that points back to <paramref name="owner"/>.</summary>
        public static PropertyInfo Inverse(PropertyInfo property, Type owner, Type target)
        {
            var attribute = Attribute(property);
            if (!string.IsNullOrEmpty(attribute.InverseProperty))
                return target.GetProperty(attribute.InverseProperty, BindingFlags.Public | BindingFlags.Instance);

            return Of(target).FirstOrDefault(p =>
                p.PropertyType == owner
                && (attribute is OneToManyAttribute ? Attribute(p) is ManyToOneAttribute : Attribute(p) is OneToOneAttribute));
        }

        public static string Column(SQLiteConnection conn, Type type, PropertyInfo property)
        {
            return conn.GetMapping(type).FindColumnWithPropertyName(property.Name)?.Name ?? property.Name;
        }

        public static object PrimaryKey(SQLiteConnection conn, object element)
        {
            return conn.GetMapping(element.GetType()).PK?.GetValue(element);
        }

        public static IList NewList(PropertyInfo property, Type elementType)
        {
            if (property.PropertyType.IsArray)
                return new ArrayList();
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
        }

        public static object AsPropertyValue(PropertyInfo property, Type elementType, IList list)
        {
            if (property.PropertyType.IsArray)
                return ((ArrayList)list).ToArray(elementType);
            return list;
        }
    }
}
