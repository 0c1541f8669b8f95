/*
 * Lets the user pick a place on a map and hands its reverse-geocoded address to the owning view
 * model. On appearing, laden moves the map to a fixed start region, waits for geolocation,
 * reverse-geocodes the device position and marks it through addPinToPosition. Map taps also go
 * through addPinToPosition, which keeps at most one "selected place" pin in pinStore. Map property
 * changes call RedrawPins, which shows stored Location rows as saved pins once the view is zoomed
 * in. Tapping a saved pin or the toolbar item runs confirmWithLocation, which passes the shared
 * adresse field to owner.SetAddress and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.Utilites.ReverseGeocode;
using LanroRen.Utilites.ReverseGeocode.Interfaces;
using LanroRen.Utilites.Translation;
using LanroRen.Views.BaustellenkontrolleDetails;
using LanroRen.Views.CustomRenders;
using LanroRen.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Position = Xamarin.Forms.Maps.Position;

namespace LanroRen.Views.Maps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapsView
    {
        /// <summary>
        /// Two-way bindable flag, false by default, backing MapVisible; the setter also enables or
        /// disables map interaction.
        /// </summary>
        public static readonly BindableProperty MapVisibleProperty = BindableProperty.Create("MapVisible", typeof(bool), typeof(MapsView), false, BindingMode.TwoWay);
        /// <summary>
        /// Wide initial span of 450 km around a fixed point, shown before the device position is
        /// known; at this zoom RedrawPins clears all saved pins.
        /// </summary>
        private static MapSpan _startPosition = MapSpan.FromCenterAndRadius(new Position(50.840834, 11.143084), Distance.FromKilometers(450));
        private bool _processing;
        private bool ShowStrasse;

        /// <summary>
        /// Last reverse-geocode result, written by addPinToPosition and CustomMap_PinTap and read
        /// by confirmWithLocation; it is null after a failed lookup.
        /// </summary>
        private Addresse adresse { get; set; }
        private IGeolocator locator { get; set; }
        private List<Location> Locations { get; set; }
        private List<CustomPin> customPinsStore { get; set; }
        private BaustellenDetailsViewModels owner { get; set; }
        private int auftraggeberID { get; set; }
        private Datenbank<Location> dbLocation { get; set; } = new Datenbank<Location>();

        /// <summary>
        /// Stores the filter and owner values and wires the pin-tap handler. The RedrawPins call
        /// here returns without drawing while the map has no visible region yet.
        /// </summary>
        public MapsView(bool showStrasse, string strasseLabel, int auftraggeberID, BaustellenDetailsViewModels owner)
        {
            InitializeComponent();
            MapVisible = false;
            ShowStrasse = showStrasse;
            StreetLabel = strasseLabel;
            this.auftraggeberID = auftraggeberID;
            this.owner = owner;

            locator = CrossGeolocator.Current;
            CustomMap.PinTap += CustomMap_PinTap;
            CustomMap.AuftraggeberID = auftraggeberID;
            RedrawPins();
        }
        /// <summary>
        /// Löscht alle CustomPins aus der Collection und von der Karte.
        /// </summary>
        private void clearCustomPins()
        {
            // Each pin's underlying map Pin is removed before the collection is cleared, so no
            // saved pin stays on the map without its CustomPin entry.
            foreach (var customPin in CustomMap.CustomPins)
            {
                CustomMap.Pins.Remove(customPin.Pin);
            }

            CustomMap.CustomPins.Clear();
        }
        /// <summary>
        /// Neuzeichnen der Pins in der Collection
        /// </summary>
        public void RedrawPins()
        {
            // On UWP this method never draws saved pins.
            if (Device.RuntimePlatform == "UWP")
            {
                return;
            }
            if (CustomMap.VisibleRegion == null)
            {
                return;
            }

            // Saved pins appear only when the visible radius is at most one mile; at the 450 km
            // start span they are all cleared.
            if (CustomMap.VisibleRegion.Radius.Miles > 1)
            {
                clearCustomPins();
                return;
            }

            var pos = CustomMap.VisibleRegion.Center;

            // Half the span on each side of the centre gives the bounding box; e.g. centre
            // latitude 50.0 with LatitudeDegrees 0.02 yields 49.99 to 50.01.
            double latSpan = CustomMap.VisibleRegion.LatitudeDegrees / 2;
            double lonSpan = CustomMap.VisibleRegion.LongitudeDegrees / 2;

            var min_lon = pos.Longitude - lonSpan;
            var max_lon = pos.Longitude + lonSpan;
            var max_lat = pos.Latitude + latSpan;
            var min_lat = pos.Latitude - latSpan;

            try
            {
                // The en-GB culture forces a dot as decimal separator, so under a German device
                // culture 50.84 is not written as 50,84, which would break the SQL BETWEEN
                // clauses.
                var dbLocations = dbLocation.Query<Location>(string.Format(new CultureInfo("en-GB"), "SELECT * FROM Location WHERE Latitude BETWEEN {0} AND {1} AND Longitude BETWEEN {2} AND {3} AND AuftraggeberID={4}", min_lat, max_lat, min_lon, max_lon, auftraggeberID)).ToList();
                // Clearing happens only after the query has returned, so a failing query leaves
                // the current pins in place.
                clearCustomPins();
                createPinsForLocations(dbLocations);

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Lädt die gespeicherten Locations in eine Liste.
        /// </summary>
        private void loadPreDefinedLocations()
        {
            // Loads every stored Location for this client; the Android renderer additionally
            // receives the list through LocationStore.
            var dbLocationsFiltered = dbLocation.Query<Location>(@"SELECT * FROM Location WHERE AuftraggeberID=" + auftraggeberID).ToList();
            Locations = dbLocationsFiltered;
            if (Device.RuntimePlatform == "Android")
            {
                CustomMap.LocationStore = dbLocationsFiltered;
            }
            // Takes a snapshot in a new list, so later changes to CustomMap.CustomPins do not
            // alter customPinsStore.
            customPinsStore = new List<CustomPin>(CustomMap.CustomPins);
        }
        /// <summary>
        /// Erstellt die Pins für die CustomMap
        /// </summary>
        /// <param name="locations">Liste von Locations</param>
        private void createPinsForLocations(List<Location> locations)
        {
            // The collection is created on first use so that the Add calls below have a target.
            if (CustomMap.CustomPins == null)
            {
                CustomMap.CustomPins = new List<CustomPin>(); ;
            }

            foreach (var l in locations)
            {
                var pos = new Position(l.Latitude, l.Longitude);
                var pin = new Pin
                {
                    Position = pos,
                    Label = l.Name,
                    Address = l.Description,
                    Type = PinType.SavedPin
                };
                // The Location ID is kept as a string so a tapped CustomPin can be traced back to
                // its database row.
                CustomMap.CustomPins.Add(new CustomPin { Pin = pin, ID = l.ID.ToString() });
                CustomMap.Pins.Add(pin);
            }
        }

        /// <summary>
        /// Bei einer Eigenschaftsänderung der Karten -> PinCollection aktualisieren
        /// </summary>
        void CustomMap_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RedrawPins();
        }
        /// <summary>
        /// Übernimmt die Adresse des angetippten Pins
        /// </summary>
        private async void CustomMap_PinTap(object sender, PinTapEventArgs e)
        {
            // Reverse-geocodes the tapped pin's position. If that succeeds and the pin has a
            // label, the label replaces Anschrift1. confirmWithLocation then runs even after a
            // failed lookup: with adresse null the owner is not updated, but the page still
            // closes.
            var pos = e.Pin.Position;
            var strReverse = string.Empty;

            strReverse = string.Format("{0}", e.Pin.Label);

            try
            {
                adresse = await DependencyService.Get<IReverseGeocode>().ReverseGeoCodeLatLonAsync(pos.Latitude,
                    pos.Longitude);
            }
            catch (Exception ex)
            {
                adresse = null;
                await DisplayAlert("Error", ex.Message, "Ok");
            }

            if (!String.IsNullOrWhiteSpace(e.Pin.Label) && adresse != null)
            {
                adresse.Anschrift1 = strReverse;
            }

            confirmWithLocation(true);
        }

        /// <summary>
        /// Gibt an, ob die Karte aktiv ist.
        /// </summary>
        public bool MapVisible
        {
            // The setter stores the value, raises change notification and switches
            // CustomMap.IsEnabled, so a hidden or loading map cannot be tapped.
            get { return (bool)GetValue(MapVisibleProperty); }

            set
            {
                SetValue(MapVisibleProperty, value);
                OnPropertyChanged(nameof(MapVisible));
                CustomMap.IsEnabled = value;
            }
        }

        /// <summary>
        /// Steuert die Anzeige des Ladeindikators.
        /// </summary>
        public bool Processing
        {
            // The setter shows or hides the wait icon and its label together with the flag.
            get { return _processing; }

            set
            {
                _processing = value;
                OnPropertyChanged("Processing");
                waitIcon.IsVisible = value;
                waitIcon.IsRunning = value;
                waitLabel.IsVisible = value;
            }
        }

        public string StreetLabel { get; private set; }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Undoes the subscriptions made in OnAppearing, so the page stops reacting to
            // "FoundPos" and to map changes while it is not shown.
            MessagingCenter.Unsubscribe<object>(this, "FoundPos");
            CustomMap.PropertyChanged -= CustomMap_PropertyChanged;
        }
        protected override async void OnAppearing()
        {
            // A "FoundPos" message from elsewhere ends loading and makes the map usable.
            MessagingCenter.Subscribe<object>(this, "FoundPos", (object sender) => {
                Processing = false;
                MapVisible = true;
            });

            try
            {
                // laden is async void, so exceptions raised after its first await do not reach
                // this catch; laden handles those itself.
                laden();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
                await DisplayAlert(TranslationModule.Trans("LanroRen.Unavailable!", "Nicht verfügbar!"),
                    TranslationModule.Trans("LanroRen.LocationServiceUnavailable", "Die Funktion zum aktuellen Standort zu Wechseln, ist auf dem Gerät momentan nicht verfügbar."), "Ok");
            }

            // From here on, every map property change, including region changes, triggers
            // RedrawPins.
            CustomMap.PropertyChanged += CustomMap_PropertyChanged;
        }

        private async void laden()
        {
            try
            {
                try
                {
                    Processing = true;
                    MapVisible = false;
                    // Short pauses give the map time to lay out; if VisibleRegion is still null
                    // after the first move, the move is repeated once with another one-second
                    // wait.
                    await Task.Delay(10);
                    CustomMap.MoveToRegion(_startPosition);
                    await Task.Delay(1000);
                    if (CustomMap.VisibleRegion == null)
                    {
                        CustomMap.MoveToRegion(_startPosition);
                        await Task.Delay(1000);
                    }

                    // Plugin.Geolocator measures accuracy in metres, so 1000 m is accepted.
                    locator.DesiredAccuracy = 1000;

                    // Polls up to ten times at one-second intervals, about ten seconds at most,
                    // until geolocation is both enabled and available.
                    for (var i = 0; i < 10; i++)
                    {
                        if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                        {
                            break;
                        }

                        await Task.Delay(1000);
                    }
                    if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                    {
                        // Waits at most 10000 ms for a fix.
                        var position = await locator.GetPositionAsync(10000);
                        if (position != null)
                        {
                            addPinToPosition(new Position(position.Latitude, position.Longitude));
                            // The one-mile radius falls within RedrawPins' threshold, so saved
                            // pins near the user become visible.
                            CustomMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(position.Latitude, position.Longitude), Distance.FromMiles(miles: 1)));
                        }
                    }
                }
                catch (Exception)
                {
                    await DisplayAlert(TranslationModule.Trans("LanroRen.Unavailable!", "Nicht verfügbar!"),
                        TranslationModule.Trans("LanroRen.LocationServiceUnavailable", "Die Funktion zum aktuellen Standort zu Wechseln, ist auf dem Gerät momentan nicht verfügbar."), "Ok");
                }
            }
            finally
            {
                // On platforms other than Android the indicator is switched back on afterwards and
                // stays on until something such as the FoundPos handler sets Processing to false.
                Processing = false;

                // von den Fingern lösen !!
                if (Device.RuntimePlatform != "Android")
                {
                    Processing = true;
                    await Task.Delay(1);
                }
            }
        }


        /// <summary>
        /// Hilfsattribut
        /// </summary>
        private Pin pinStore { get; set; }
        /// <summary>
        /// Works only while geolocation is enabled. It reverse-geocodes pos, sets the page title to
        /// the address and replaces the previous marker kept in pinStore. On Android the new pin is
        /// stored but not added to Pins; elsewhere it is added only when setPositionPin is true.
        /// </summary>
        private async void addPinToPosition(Position pos, bool setPositionPin = true)
        {
            if (CrossGeolocator.Current.IsGeolocationEnabled)
            {
                try
                {
                    adresse = await DependencyService.Get<IReverseGeocode>().ReverseGeoCodeLatLonAsync(pos.Latitude,
                        pos.Longitude);

                    if (adresse == null)
                    {
                        // No address for the point: the user is told and the map is disabled until
                        // another lookup succeeds.
                        await Application.Current.MainPage.DisplayAlert(TranslationModule.Trans("LanroRen.Adresseermitteln", "Adresse ermitteln"), TranslationModule.Trans("LanroRen.NoAddressFound", "Es konnte keine Adresse an diesem Punkt ermittelt werden."), "OK");
                        MapVisible = false;
                        return;
                    }

                    // Builds e.g. "Street 1,12345 Town" from Anschrift1, PLZ and Ort, used for
                    // both the title and the pin address.
                    var strassenAdresse = string.Format("{0},{1} {2}", adresse.Anschrift1, adresse.PLZ, adresse.Ort);

                    Title = TranslationModule.Trans("LanroRen.Location:" , "Ort:")+ " " + strassenAdresse;

                    if (Device.RuntimePlatform != "Android")
                    {
                        Processing = false;
                    }

                    MapVisible = true;

                    // entfernen eines Pines um keine Pins doppelt zu markieren
                    if (pinStore != null)
                    {
                        // Removing the earlier marker first keeps a single selected-place pin on
                        // the map.
                        CustomMap.Pins.Remove(pinStore);
                    }

                    var pin = new Pin()
                    {
                        Position = pos,
                        Label = TranslationModule.Trans("LanroRen.FoundLocation", "ausgewählter Ort"),
                        Address = strassenAdresse,
                        Type = PinType.Place
                    };
                    pinStore = pin;
                    if (Device.RuntimePlatform != "Android" && setPositionPin)
                    {

                        CustomMap.Pins.Add(pin);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "Ok");
                }
            }
        }
        /// <summary>
        /// Handler CustomMapTap
        ///  sets Pin to Position
        /// </summary>
        private void CustomMap_Tap(object sender, TapEventArgs e)
        {

            // SetPositionPin from the custom tap arguments decides whether the marker is drawn.
            addPinToPosition(e.Position, e.SetPositionPin);
        }

        /// <summary>
        /// For a map tap or the toolbar, the street stays only if ShowStrasse is set and the user
        /// answers yes; otherwise Anschrift1 is emptied. For a saved pin (isCustomPin) Anschrift1
        /// is kept unchanged. Without an address the owner is left untouched, but the page is
        /// always closed: modally on UWP, by a normal pop elsewhere.
        /// </summary>
        private async void confirmWithLocation(bool isCustomPin = false)
        {
            if (adresse != null)
            {
                if (!isCustomPin)
                {
                    if (ShowStrasse)
                    {
                        if (
                            await
                                DisplayAlert(
                            Utils.SaveFormat(TranslationModule.Trans("LanroRen.UseStreetTitle", "{0} übernehmen?"), StreetLabel),
                            Utils.SaveFormat(TranslationModule.Trans("LanroRen.UseStreet?", "Soll die {0} mit übernommen werden?"), StreetLabel),
                                    TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"),
                                    TranslationModule.GetInstance().Translate("LanroRen.No", "Nein")))
                        { }
                        else
                        { adresse.Anschrift1 = ""; }
                    }
                    else
                    {
                        adresse.Anschrift1 = "";
                    }
                }

                owner.SetAddress(adresse);
            }
            if (Device.RuntimePlatform == "UWP")
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Confirms whatever address the last map tap or the device position left in adresse.
            confirmWithLocation();
        }
    }
}
