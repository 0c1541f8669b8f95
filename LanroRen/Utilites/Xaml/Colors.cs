/*
 * Holds the app header background colour, parsed once from a hex string.
 */
using Xamarin.Forms;

namespace LanroRen.Utilites.Xaml
{
    public static class Colors
    {
        public static Color AppHeaderBackground = Color.FromHex("#eeeeee");
    }
}
