// Stand-in for Xamarin.GooglePlayServices.Maps: an in-memory GoogleMap whose clicks, camera moves and info windows the user side raises.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Xamarin.Forms;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; }
        public bool ZoomGesturesEnabled { get; set; } = true;
        public bool ScrollGesturesEnabled { get; set; } = true;
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(CameraPosition position)
        {
            Position = position;
        }

        internal CameraPosition Position { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition);

        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(new CameraPosition(latLng, zoom));
    }

    public sealed class Projection : Java.Lang.Object
    {
        internal Projection(VisibleRegion visibleRegion)
        {
            VisibleRegion = visibleRegion;
        }

        public VisibleRegion VisibleRegion { get; }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        // The screen of a common phone in dp; one tile of 256 dp covers 360° at zoom 0.
        private const double WidthDp = 411, HeightDp = 683;
        private IInfoWindowAdapter infoWindowAdapter;

        public interface IInfoWindowAdapter
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public sealed class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point)
            {
                Point = point;
            }

            public LatLng Point { get; }
        }

        public sealed class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }
        }

        public sealed class InfoWindowCloseEventArgs : EventArgs
        {
            public InfoWindowCloseEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }
        }

        public sealed class CameraChangeEventArgs : EventArgs
        {
            public CameraChangeEventArgs(CameraPosition position)
            {
                Position = position;
            }

            public CameraPosition Position { get; }
        }

        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler<InfoWindowCloseEventArgs> InfoWindowClose;
        public event EventHandler<CameraChangeEventArgs> CameraChange;

        public UiSettings UiSettings { get; } = new UiSettings();

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(51.1657, 10.4515), 5);

        /// <summary>Markers shown now.</summary>
        public List<Marker> Markers { get; } = new List<Marker>();

        /// <summary>The marker whose info window is open, and the view the adapter gave for it.</summary>
        public Marker InfoWindowMarker { get; private set; }

        public Android.Views.View InfoWindowView { get; private set; }

        public Projection Projection
        {
            get
            {
                // The visible region comes from a fixed phone size in dp and not from the view's
                // measured size. At zoom 0 the longitude span is 360·411/256 ≈ 578°, more than the
                // whole globe.
                double lonSpan = 360.0 * WidthDp / (256.0 * Math.Pow(2, CameraPosition.Zoom));
                double latSpan = lonSpan * HeightDp / WidthDp * Math.Cos(CameraPosition.Target.Latitude * Math.PI / 180);
                var t = CameraPosition.Target;
                return new Projection(new VisibleRegion(new LatLngBounds(
                    new LatLng(t.Latitude - latSpan / 2, t.Longitude - lonSpan / 2),
                    new LatLng(t.Latitude + latSpan / 2, t.Longitude + lonSpan / 2))));
            }
        }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter)
        {
            infoWindowAdapter = adapter;
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            Markers.Add(marker);
            return marker;
        }

        public void MoveCamera(CameraUpdate update)
        {
            // The camera takes the update exactly as given, with none of the zoom clamping Google
            // Maps applies.
            CameraPosition = update.Position;
            CameraChange?.Invoke(this, new CameraChangeEventArgs(CameraPosition));
        }

        /// <summary>
        /// No animation: the camera jumps at once, just like MoveCamera.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);

        /// <summary>The user taps the map at a point that is no marker.</summary>
        public void PerformMapClick(LatLng point)
        {
            CloseInfoWindow();
            MapClick?.Invoke(this, new MapClickEventArgs(point));
        }

        /// <summary>The user taps a marker: its info window opens.</summary>
        public void PerformMarkerClick(Marker marker)
        {
            // Unlike Google Maps' default marker click, the camera does not move to center the
            // marker.
            CloseInfoWindow();
            InfoWindowMarker = marker;
            // With no adapter, or when both adapter methods give null, InfoWindowView stays null,
            // where Google Maps falls back to its default window.
            InfoWindowView = infoWindowAdapter?.GetInfoWindow(marker) ?? infoWindowAdapter?.GetInfoContents(marker);
        }

        /// <summary>The user taps the open info window.</summary>
        public void PerformInfoWindowClick()
        {
            if (InfoWindowMarker != null)
            {
                InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(InfoWindowMarker));
            }
        }

        internal void CloseInfoWindow()
        {
            var marker = InfoWindowMarker;
            if (marker != null)
            {
                InfoWindowMarker = null;
                InfoWindowView = null;
                InfoWindowClose?.Invoke(this, new InfoWindowCloseEventArgs(marker));
            }
        }

        internal void Remove(Marker marker)
        {
            Markers.Remove(marker);
            if (marker == InfoWindowMarker)
            {
                CloseInfoWindow();
            }
        }
    }

    public class MapView : Android.Views.ViewGroup
    {
        public MapView(Context context) : base(context)
        {
        }

        /// <summary>The map this view shows (available once GetMapAsync was called).</summary>
        public GoogleMap GoogleMap { get; private set; }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (GoogleMap == null)
            {
                GoogleMap = new GoogleMap();
            }
            Device.BeginInvokeOnMainThread(() => callback.OnMapReady(GoogleMap));
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => FormattableString.Invariant($"lat/lng: ({Latitude},{Longitude})");
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }

        public LatLng Northeast { get; }
    }

    public sealed class VisibleRegion : Java.Lang.Object
    {
        public VisibleRegion(LatLngBounds latLngBounds)
        {
            LatLngBounds = latLngBounds;
        }

        public LatLngBounds LatLngBounds { get; }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }

        public float Zoom { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private LatLng target = new LatLng(0, 0);
            private float zoom;

            public Builder Target(LatLng location)
            {
                target = location;
                return this;
            }

            public Builder Zoom(float value)
            {
                zoom = value;
                return this;
            }

            public CameraPosition Build() => new CameraPosition(target, zoom);
        }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(float hue)
        {
            Hue = hue;
        }

        public float Hue { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public const float HueRed = 0, HueGreen = 120;

        public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor(HueRed);

        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor(hue);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        private static int lastId;
        private readonly GoogleMap map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Id = "m" + lastId++;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Hue = options.Icon?.Hue ?? BitmapDescriptorFactory.HueRed;
        }

        public string Id { get; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public bool Visible { get; set; } = true;
        public float Hue { get; }

        public void Remove() => map.Remove(this);
    }
}
