/*
 * Switch subclass adding no members of its own.
 */
using Xamarin.Forms;

namespace LanroRen.Views.CustomRenders
{
    public class CustomSwitch : Switch
    {
    }
}
