using Xamarin.Forms;

namespace LanroRen.Views.Kontrolle
{
    /// <summary>
    /// Defines the states of Notes in a Kontrollkriterium
    /// </summary>
    public enum NoteState
    {
        /// <summary>
        /// The Note is not set
        /// </summary>
        NotSet,

        /// <summary>
        /// The Note is set
        /// </summary>
        Set,

        /// <summary>
        /// The Note is set with attached Foto(s)
        /// </summary>
        SetWFiles
    }
}
