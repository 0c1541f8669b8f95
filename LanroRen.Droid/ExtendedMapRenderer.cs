/*
 * Renders CustomMap on Google Maps. GetMapAsync leads to OnMapReady, which wires up the map events
 * and makes this class the info-window adapter. On each camera change above zoom 15, it loads
 * local Location rows inside the visible bounds for the map's AuftraggeberID and redraws them as
 * green markers, keeping the marker whose info window is open. A separate userSelectedPosition
 * marker is placed at the device position once and at each map tap, titled with a reverse-geocoded
 * address when one is found.
 */
using Android.Content;
using LanroRen.Data;
using LanroRen.Droid;
using LanroRen.Models;
using LanroRen.Utilites;
using LanroRen.Utilites.ReverseGeocode;
using LanroRen.Views.CustomRenders;
using LanroRen.Views.Maps;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomMap), typeof(ExtendedMapRenderer))]
namespace LanroRen.Droid
{
	public class ExtendedMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter, IOnMapReadyCallback
	{
		private GoogleMap _map;
		/// <summary>
		/// Reset when a layout pass reports a change, so a later VisibleRegion change passes the
		/// check in OnElementPropertyChanged again.
		/// </summary>
		private bool isDrawn;

		private bool firstTime { get; set; } = true;
		/// <summary>
		/// Stays true until centring on the device position has succeeded once.
		/// </summary>
		private bool isFirstTime { get; set; } = true;
		public ExtendedMapRenderer(Context context) : base(context)
		{

		}

		/// <summary>
		/// Native markers drawn for pins. drawMarkers hides them and drops all except the selected
		/// one before adding new ones.
		/// </summary>
		List<Marker> markerStore { get; set;}
		List<CustomPin> customPins { get; set; }
		/// <summary>
		/// Marker with an open info window. It is set in GetInfoContents and cleared when that
		/// window closes.
		/// </summary>
		Marker selectedMarker { get; set; }
		Marker userSelectedPosition { get; set; }
		MarkerOptions marker { get; set; }

        Datenbank<Location> dbLocation;

        public void OnMapReady(GoogleMap googleMap)
		{
			_map = googleMap;

			if (_map != null)
			{
				_map.MapClick += googleMap_MapClick;
				_map.InfoWindowClick += NativeMap_InfoWindowClick;
				_map.CameraChange += _map_CameraChange;
				_map.InfoWindowClose += _map_InfoWindowClose;
				_map.SetInfoWindowAdapter(this);

				_map.UiSettings.ZoomControlsEnabled = Map.HasZoomEnabled;
				_map.UiSettings.ZoomGesturesEnabled = Map.HasZoomEnabled;
				_map.UiSettings.ScrollGesturesEnabled = Map.HasScrollEnabled;
				(Element as CustomMap)?.OnLoad();
			}
		}

		private void _map_InfoWindowClose(object sender, GoogleMap.InfoWindowCloseEventArgs e)
		{
			selectedMarker = null;
		}

		/// <summary>
		/// Rebuilds customPins from scratch while holding a lock on that list. Above zoom 15 it
		/// loads locations. At 15 or below the list stays empty, so redrawing removes all pin
		/// markers. A failed query leaves an empty list, and any other exception is swallowed.
		/// </summary>
		private async void _map_CameraChange(object sender, GoogleMap.CameraChangeEventArgs e)
		{
			lock (customPins)
			{
				try
				{
					float currentZoomLevel = _map.CameraPosition.Zoom;

					customPins.Clear();

					if(currentZoomLevel > 15)
                    {
                        var southWestPoint = _map.Projection.VisibleRegion.LatLngBounds.Southwest;
                        var northEastPoint = _map.Projection.VisibleRegion.LatLngBounds.Northeast;

                        if (dbLocation == null)
                            dbLocation = new Datenbank<Location>();

                        var locations = new List<Location>();

                        try
                        {
                            // The en-GB culture writes coordinates with a decimal point, so a
                            // bound of 48.5 appears as 48.5 and not as 48,5 under a culture that
                            // uses a comma.
                            locations = dbLocation.Query<Location>(string.Format(new CultureInfo("en-GB"), "SELECT * FROM Location WHERE Latitude BETWEEN {0} AND {1} AND Longitude BETWEEN {2} AND {3} AND AuftraggeberID={4}",
                                      southWestPoint.Latitude, northEastPoint.Latitude, southWestPoint.Longitude, northEastPoint.Longitude, (Element as CustomMap).AuftraggeberID)).ToList();
                        }
                        catch (Exception) { }

                        locations?.ForEach(location =>
                        {
                            var position = new Xamarin.Forms.Maps.Position(location.Latitude, location.Longitude);
                            var pin = new Pin { Position = position, Label = location.Name, Address = location.Description, Type = PinType.Place };
                            customPins.Add(new CustomPin { ID = location.ID.ToString(), Pin = pin });

                        });
                    }
                    else
                    {
                        customPins.Clear();
                    }

					drawMarkers();
				}
				catch (Exception)
				{
				}
			}
		}

	    /// <summary>
	    /// Runs on every property change once the map exists, and before that only on a
	    /// VisibleRegion change while isDrawn is false. The first time geolocation is available and
	    /// enabled, it waits for a position with no timeout, animates the camera there at zoom 15,
	    /// and replaces userSelectedPosition with a marker at that point. FoundPos is sent each
	    /// time the outer check passes.
	    /// </summary>
	    protected override async void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (_map != null || (e.PropertyName.Equals("VisibleRegion") && !isDrawn))
			{
				if (firstTime)
				{
					firstTime = false;
				}
				isDrawn = true;

				var locator = CrossGeolocator.Current;
				if (_map != null && locator.IsGeolocationAvailable && locator.IsGeolocationEnabled && isFirstTime)
				{
					Plugin.Geolocator.Abstractions.Position pos = await locator.GetPositionAsync(System.Threading.Timeout.Infinite);
					var builder = new CameraPosition.Builder();
					marker = new MarkerOptions();
					marker.SetPosition(new LatLng(pos.Latitude, pos.Longitude));

					var reverseGeocode = new ReverseGeocode();

					Addresse address = null;
					try
					{
						// A failed reverse geocode leaves the marker without a title and snippet
						// instead of stopping.
						address = await reverseGeocode.ReverseGeoCodeLatLonAsync(pos.Latitude, pos.Longitude);
					}
					catch (Exception)
					{

					}


					if (address != null)
					{
						marker.SetTitle(address.Anschrift1);
						marker.SetSnippet(address.PLZ + " " + address.Ort);
					}

					builder.Target(new LatLng(pos.Latitude, pos.Longitude));
					builder.Zoom(15);
					var cameraPosition = builder.Build();
					_map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(cameraPosition));

					if (userSelectedPosition != null)
					{
						userSelectedPosition.Visible = false;
						userSelectedPosition = null;
					}

					userSelectedPosition = _map.AddMarker(marker);

					isFirstTime = false;
				}

				MessagingCenter.Send<object>(this, "FoundPos");

			}
		}

		/// <summary>
		/// Hides every stored marker that is not at the selected marker's position, then removes
		/// all but the selected marker object from markerStore. It adds a marker for each pin
		/// except one at the selected position, so the open info window keeps its marker.
		/// </summary>
		private void drawMarkers()
		{
			if (markerStore == null)
				markerStore = new List<Marker>();

			markerStore.ForEach(pin =>
			{
				if (selectedMarker == null || (selectedMarker.Position.Latitude != pin.Position.Latitude || selectedMarker.Position.Longitude != pin.Position.Longitude))
				{
					pin.Visible = false;
				}
			});

			markerStore.RemoveAll(m => m != selectedMarker);

			foreach (CustomPin customPin in customPins)
			{
				if (selectedMarker != null)
					if (Equals(customPin.Pin.Position.Latitude, selectedMarker.Position.Latitude) && Equals(customPin.Pin.Position.Longitude, selectedMarker.Position.Longitude))
						continue;


				MarkerOptions marker = new MarkerOptions();
				marker.SetPosition(new LatLng(customPin.Pin.Position.Latitude, customPin.Pin.Position.Longitude));
				marker.SetTitle(customPin.Pin.Label);
				marker.SetSnippet(customPin.Pin.Address);
				marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueGreen));
				markerStore.Add(_map.AddMarker(marker));
			}
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);
			if (changed)
				isDrawn = false;
		}

		/// <summary>
		/// Detaches the handlers from the current map. For a new element it resets the pin list and
		/// requests the map again, which ends in OnMapReady.
		/// </summary>
		protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
		{
			base.OnElementChanged(e);

			if (_map != null)
			{
				_map.MapClick -= googleMap_MapClick;
				_map.InfoWindowClick -= NativeMap_InfoWindowClick;
				_map.CameraChange -= _map_CameraChange;
				_map.InfoWindowClose -= _map_InfoWindowClose;
			}

			if (e.NewElement != null)
			{

		    	customPins = new List<CustomPin>();

				Control.GetMapAsync(this);
			}
		}

		/// <summary>
		/// Only info windows of location pins reach OnPinTap. The position marker has no CustomPin
		/// and is ignored.
		/// </summary>
		private void NativeMap_InfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
		{
			var customPin = GetCustomPin(e.Marker);
			if (customPin == null)
			{
				return;
			}
			((CustomMap)Element).OnPinTap(customPin.Pin);

		}

		/// <summary>
		/// Reports the tap to CustomMap, then reverse-geocodes the point and moves
		/// userSelectedPosition there. The previous marker is hidden, not removed.
		/// </summary>
		async void googleMap_MapClick(object sender, GoogleMap.MapClickEventArgs e)
		{
			((CustomMap)Element).OnTap(new Xamarin.Forms.Maps.Position(e.Point.Latitude, e.Point.Longitude), true);

			MarkerOptions marker = new MarkerOptions();
			marker.SetPosition(new LatLng(e.Point.Latitude, e.Point.Longitude));

			var reverseGeocode = new ReverseGeocode();

			Addresse address = null;
			try
			{
				address = await reverseGeocode.ReverseGeoCodeLatLonAsync(e.Point.Latitude, e.Point.Longitude);
			}
			catch (Exception)
			{

			}


			if (address != null)
			{
				marker.SetTitle(address.Anschrift1);
				marker.SetSnippet(address.PLZ + " " + address.Ort);
			}

			drawMarkers();

			if (userSelectedPosition != null)
				userSelectedPosition.Visible = false;

			userSelectedPosition = _map.AddMarker(marker);


		}

		/// <summary>
		/// Records the marker as selected before anything else, so drawMarkers keeps it. Markers
		/// without a CustomPin, such as userSelectedPosition, get null and so the default contents.
		/// </summary>
		public Android.Views.View GetInfoContents(Marker marker)
		{
			selectedMarker = marker;

			LayoutInflater inflater;

			if ((inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater) != null)
			{
				var customPin = GetCustomPin(marker);
				if (customPin == null)
				{
					return null;
				}

				var view = inflater.Inflate(Resource.Layout.MapInfoWindow, null);

				var infoTitle = view.FindViewById<TextView>(Resource.Id.InfoWindowTitle);
				var infoSubtitle = view.FindViewById<TextView>(Resource.Id.InfoWindowSubtitle);

				if (infoTitle != null)
				{
					infoTitle.Text = marker.Title;
				}
				if (infoSubtitle != null)
				{
					infoSubtitle.Text = marker.Snippet;
				}

				return view;
			}
			return null;
		}

		/// <summary>
		/// Matches on exact position equality, so several pins at the same coordinates resolve to
		/// the first one in the list.
		/// </summary>
		CustomPin GetCustomPin(Marker marker)
		{
			var position = new Xamarin.Forms.Maps.Position(marker.Position.Latitude, marker.Position.Longitude);
			foreach (var pin in customPins)
			{
				if (pin.Pin.Position == position)
				{
					return pin;
				}
			}
			return null;
		}

		/// <summary>
		/// Null keeps the default window frame, and GetInfoContents supplies what goes inside it.
		/// </summary>
		public Android.Views.View GetInfoWindow(Marker marker)
		{
			return null;
		}
	}
}
