/*
 * ViewCell carrying a settable integer ID alongside its content.
 */
using Xamarin.Forms;

namespace LanroRen.Views.CustomRenders
{
    public class ViewCellWithId : ViewCell
    {
        public int ID { get; set; }
    }
}
