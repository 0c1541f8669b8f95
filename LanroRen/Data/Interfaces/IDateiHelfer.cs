using System.IO;

namespace LanroRen.Data.Interfaces
{
    /// <summary>
    /// Stellt Methoden zur Interaktion mit Dateien(Streams) auf der verwendeten Plattform bereit.
    /// </summary>
    public interface IDateiHelfer
    {
        /// <summary>
        /// Prüft ob eine Datei mit gegebenem Namen existiert.
        /// </summary>
        bool DateiExistiert(string dateiName);

        /// <summary>
        /// Gibt einen Stream auf die angegebene Datei zurück.
        /// </summary>
        Stream StreamErstellen(string dateiName);

        /// <summary>
        /// Gibt den Pfad zur lokal gespeicherten Datei mit diesem Namen zurück.
        /// </summary>
        string ErhalteLokalenDateiPfad(string dateiName);

        /// <summary>
        /// Löscht eine Datei mit gegebenem Namen im lokalen Pfad
        /// </summary>
        bool DateiLoeschen(string filename);

        /// <summary>
        /// Benennt existierende Datei zu neuem Namen um
        /// </summary>
        bool DateiUmbenennen(string oldFileName, string newFileName);

    }
}
