using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanroRen.ViewModels
{
    /// <summary>
    /// Basisklasse aller ViewModels: meldet Änderungen der Eigenschaften an die Oberfläche.
    /// </summary>
    public abstract class BasisViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setzt das Feld auf den neuen Wert und meldet die Änderung, falls sich der Wert unterscheidet.
        /// </summary>
        /// <returns>true, wenn der Wert geändert wurde.</returns>
        public bool SetzeEigenschaft<T>(ref T feld, T wert, [CallerMemberName] string eigenschaftName = null)
        {
            // Equal values raise no PropertyChanged and return false, so bindings are not
            // refreshed needlessly.
            if (EqualityComparer<T>.Default.Equals(feld, wert))
            {
                return false;
            }

            // The field is written before the event is raised, so handlers read the new value.
            feld = wert;
            OnPropertyChanged(eigenschaftName);
            return true;
        }

        /// <summary>
        /// Meldet die Änderung einer Eigenschaft ("" oder null: alle Eigenschaften).
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string eigenschaftName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(eigenschaftName));
        }
    }
}
