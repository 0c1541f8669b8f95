using System.Linq;
using System.Reflection;

namespace LanroRen.Utilites.Extensions
{
    public static class CastExtension
    {
        /// <summary>
        /// Erzeugt ein neues Objekt der abgeleiteten Klasse mit allen Eigenschaften des Quellobjekts.
        /// </summary>
        public static TTo DownCast<TTo, TFrom>(this TFrom quelle)
            where TTo : TFrom, new()
        {
            // Copies only the properties declared on TFrom. Properties that exist only on TTo keep
            // their defaults.
            return Kopiere<TFrom, TTo>(quelle, new TTo());
        }

        /// <summary>
        /// Erzeugt ein neues Objekt der Basisklasse mit allen ihren Eigenschaften aus dem Quellobjekt.
        /// </summary>
        public static TTo UpCast<TTo, TFrom>(this TFrom quelle)
            where TFrom : TTo
            where TTo : new()
        {
            // Copies only the properties of TTo, so extra properties of the derived source are
            // dropped.
            return Kopiere<TTo, TTo>(quelle, new TTo());
        }

        private static TZiel Kopiere<TTyp, TZiel>(TTyp quelle, TZiel ziel)
            where TZiel : TTyp
        {
            // A null source gives null and no new object.
            if (quelle == null)
            {
                return default(TZiel);
            }

            // Only public, non-indexed instance properties with a public setter are copied.
            var eigenschaften = typeof(TTyp).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0);

            foreach (var eigenschaft in eigenschaften)
            {
                // Shallow copy: reference-type values are shared between source and target.
                eigenschaft.SetValue(ziel, eigenschaft.GetValue(quelle));
            }
            return ziel;
        }
    }
}
