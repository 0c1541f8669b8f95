/*
 * Replaces the default renderer for all ViewCells, so each native cell view gets the selector
 * drawable as its background.
 */
using System;
using Android.Content;
using Android.Views;
using LanroRen.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer (typeof (ViewCell), typeof (CustomSelectViewCellRenderer))]

namespace LanroRen.Droid
{
	public class CustomSelectViewCellRenderer : ViewCellRenderer
	{
		public CustomSelectViewCellRenderer ()
		{
		}

        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context)
        {
            // If building the cell or setting its background throws, the recycled convertView is
            // returned instead, and that is null when no view is being reused.
            try
            {
                var result = base.GetCellCore(item, convertView, parent, context);
                result.SetBackgroundResource(Resource.Drawable.selector);
                return result;
            }
            catch (Exception)
            {
                return convertView;
            }
        }
    }
}
