/*
 * Pairs a Xamarin.Forms map pin with a string identifier.
 */
using Xamarin.Forms.Maps;

namespace LanroRen.Views.Maps
{
    public class CustomPin
    {
        public Pin Pin { get; set; }
        public string ID { get; set; }
    }
}
