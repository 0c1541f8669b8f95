/*
 * An observable collection that also carries a title, an index string and a flag, so a grouped
 * list can show a header for each group. ReloadElement makes any view bound to the group redraw
 * it.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LanroRen.Utilites.Extensions
{
    public class Gruppierung<T> : ObservableCollection<T>
    {
        private string titel;
        private string index;

        public string Titel
        {
            get
            {
                return titel;
            }

            set
            {
                titel = value;
            }
        }

        public string Index
        {
            get
            {
                return index;
            }

            set
            {
                index = value;
            }
        }
        public bool Uebertragen{ get; set; }

        /// <summary>
        /// Löst OnCollectionChanged aus und lädt die Control neu
        /// </summary>
        /// <param name="element">Element</param>
        public void ReloadElement(T element)
        {
            // A Reset notification makes listeners re-read the whole collection rather than a
            // single item.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
