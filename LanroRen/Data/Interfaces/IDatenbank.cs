using System.Collections.Generic;
using QSShared.Interfaces;

namespace LanroRen.Data.Interfaces
{
    /// <summary>
    /// Stellt Methoden zur Interaktion mit der lokalen Datenbank bereit.
    /// </summary>
    public interface IDatenbank<T> where T : IModel, new()
    {
        /// <summary>
        /// Hängt eine Entität an die Datenbank hinzu.
        /// </summary>
        /// <param name="mitKind">Gibt an, ob ebenfalls alle Kind-Objekte gescheiben werden sollen</param>
        int Hinzufuegen(T neu, bool mitKind = false);

        /// <summary>
        /// Lädt alle Entitäten der aktuellen Tabelle aus der Datenbank.
        /// </summary>
        /// <param name="mitKind">Gibt an, ob die gesamte Struktur der obersten Entität mit Kind-Objekten geladen werden soll.</param>
        IEnumerable<T> Laden(bool mitKind = false);

        /// <summary>
        /// Lädt eine Entität aus der Datenbank anhand der übergebenen ID.
        /// </summary>
        T Laden(int iD);

        /// <summary>
        /// Scheinbar Downgrade: Löscht eine Entität mit aus der Datenbank.
        /// </summary>
        /// <param name="iD">ID der zu löschenden Entität.</param>
        void Loeschen(int iD);

        /// <summary>
        /// Aktualisiert die in der Datenbank gespeicherte Entität mit ggf. veränderten Inhalten.
        /// </summary>
        /// <param name="update">Die veraltete Entität, die aktualisiert werden soll.</param>
        /// <param name="mitKind">Gibt an, ob die gesamte Struktur der übergebenen Entität mit Kind-Objekten aktualisiert werden soll.</param>
        void Update(T update, bool mitKind = false);
    }
}
