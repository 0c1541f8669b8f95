using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanroRen.Models;
using LanroRen.Utilites.Translation;

namespace LanroRen.Utilites.Extensions
{
    public static class ObservableCollectionExtension
    {
        /// <summary>
        /// Wandelt Gruppen in die Gruppierungen einer gruppierten Liste um. Titel und Index sind der Schlüssel;
        /// bei bool-Schlüsseln (übertragen ja/nein) ist Uebertragen der Schlüssel und der Titel übersetzt.
        /// </summary>
        /// <param name="sortiert">Gibt an, ob die Gruppen nach ihrem Schlüssel sortiert werden (false vor true).</param>
        public static ObservableCollection<Gruppierung<T>> ZuListGruppierung<TKey, T>(this IEnumerable<IGrouping<TKey, T>> gruppen, bool sortiert)
        {
            // The default comparer is used. For bool keys false sorts before true, so the "Offen"
            // group comes first.
            var liste = sortiert ? gruppen.OrderBy(g => g.Key) : gruppen;
            var ergebnis = new ObservableCollection<Gruppierung<T>>();

            foreach (var gruppe in liste)
            {
                var gruppierung = new Gruppierung<T>();
                // Only bool keys set Uebertragen. For any other key it stays false.
                if (gruppe.Key is bool uebertragen)
                {
                    gruppierung.Uebertragen = uebertragen;
                    gruppierung.Titel = GruppenTitel(uebertragen);
                }
                else
                {
                    // A null key gives a null title and a null index.
                    gruppierung.Titel = gruppe.Key?.ToString();
                }
                // The jump index always equals the displayed title.
                gruppierung.Index = gruppierung.Titel;

                foreach (var element in gruppe)
                {
                    gruppierung.Add(element);
                }
                ergebnis.Add(gruppierung);
            }
            return ergebnis;
        }

        /// <summary>
        /// Fügt eine neue Kontrolle am Anfang der Gruppe der nicht übertragenen Kontrollen ein (die Gruppe wird bei Bedarf angelegt).
        /// </summary>
        public static void Hinzufuegen(this ObservableCollection<Gruppierung<KontrolleModel>> gruppen, KontrolleModel kontrolle)
        {
            // A null Kontrolle, or one already in any group, is ignored, so it is never listed
            // twice.
            if (kontrolle == null || gruppen.Any(g => g.Contains(kontrolle)))
            {
                return;
            }

            var offen = gruppen.FirstOrDefault(g => !g.Uebertragen);
            if (offen == null)
            {
                offen = new Gruppierung<KontrolleModel> { Uebertragen = false, Titel = GruppenTitel(false) };
                offen.Index = offen.Titel;
                // A new open group goes to the top, matching the false-before-true order of the
                // sorted list.
                gruppen.Insert(0, offen);
            }
            // The newest Kontrolle is placed first in the open group.
            offen.Insert(0, kontrolle);
        }

        /// <summary>
        /// Entfernt die Kontrolle aus ihrer Gruppe.
        /// </summary>
        public static void Loeschen(this ObservableCollection<Gruppierung<KontrolleModel>> gruppen, KontrolleModel kontrolle)
        {
            if (kontrolle == null)
            {
                return;
            }

            foreach (var gruppe in gruppen)
            {
                // Also matches by ID, so a reloaded copy of the same Kontrolle is found. Only the
                // first match is removed, and an emptied group stays in the list.
                var element = gruppe.FirstOrDefault(k => k == kontrolle || k.ID == kontrolle.ID);
                if (element != null)
                {
                    gruppe.Remove(element);
                    return;
                }
            }
        }

        private static string GruppenTitel(bool uebertragen)
        {
            return uebertragen
                ? TranslationModule.Trans("LanroRen.Übertragen", "Übertragen")
                : TranslationModule.Trans("LanroRen.Offen", "Offen");
        }
    }
}
