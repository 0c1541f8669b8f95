/*
 * Base for models that can be selected in lists. It keeps a selection flag that is neither stored
 * as a SQLite column nor serialised to JSON, and raises PropertyChanged for bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SQLite;

namespace LanroRen.Models.Base
{
    /// <summary>
    /// Basisklasse der auswählbaren Datenbank-Modelle: Auswahlzustand und Änderungsmeldungen.
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged
    {
        private bool istAusgewaehlt;

        public event PropertyChangedEventHandler PropertyChanged;

        [Ignore]
        [JsonIgnore]
        public bool IstAusgewaehlt
        {
            get
            {
                return istAusgewaehlt;
            }
            set
            {
                // Assigning the current value raises no event, so repeated sets cause no redundant
                // UI updates.
                if (istAusgewaehlt != value)
                {
                    istAusgewaehlt = value;
                    OnPropertyChanged(nameof(IstAusgewaehlt));
                }
            }
        }

        /// <summary>
        /// When called without an argument, the compiler fills in the calling member's name.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string eigenschaftName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(eigenschaftName));
        }
    }
}
