/*
 * Renderer exported for every Xamarin.Forms Picker: once the base renderer has created the native
 * control, the control's content is aligned to the right.
 */
using LanroRen.Droid;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Picker), typeof(CustomPickerRenderer))]

namespace LanroRen.Droid
{
    public class CustomPickerRenderer: PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
                Control.Gravity = GravityFlags.Right;
        }
    }
}
