/*
 * Entry subclass adding no members; CustomEntryCell uses it as input.
 */
using Xamarin.Forms;

namespace LanroRen.Views.CustomRenders
{
    public class CustomEntry : Entry
    {
    }
}
