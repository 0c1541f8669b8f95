/*
 * Holds a single result as one freely settable text property, Note.
 */
using LanroRen.ViewModels;
using Xamarin.Forms;

namespace LanroRen.Views.Zusammenfassung
{
    class Ergebnis
    {
        public string Note { get; set; }
    }
}
