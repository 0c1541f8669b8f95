using LanroRen.ViewModels;
using Xamarin.Forms;

namespace LanroRen.Views.Zusammenfassung
{
    class Ergebniss
    {
        public string Note { get; set; }
    }
}
