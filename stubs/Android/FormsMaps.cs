// Stand-in for Xamarin.Forms.Maps.Android: FormsMaps.Init and the MapRenderer base that shows a Map on an in-memory GoogleMap.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>
    {
        // One tile of 256 dp spans 360° at zoom 0; the view is as wide as a common phone.
        private const double WidthDp = 411;

        public MapRenderer(Context context) : base(context)
        {
        }

        protected Map Map => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new MapView(Context));
            }
        }

        /// <summary>A region the element moved to is shown by moving the map's camera there.</summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var region = Element?.VisibleRegion;
            if (e.PropertyName == nameof(Map.VisibleRegion) && region != null && Control?.GoogleMap != null)
            {
                var zoom = Math.Log(360.0 * WidthDp / (256.0 * region.LongitudeDegrees), 2);
                Control.GoogleMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(region.Center.Latitude, region.Center.Longitude), (float)Math.Max(0, Math.Min(21, zoom))));
            }
        }
    }
}
