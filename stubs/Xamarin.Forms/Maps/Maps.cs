// Stand-in for Xamarin.Forms.Maps: map view, pins and geographic value types (headless, no drawing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// Provides a headless map whose pins live in an observable list. With no renderer,
    /// MoveToRegion records the requested span and sets VisibleRegion at once. Position and MapSpan
    /// clamp their inputs when constructed, and MapSpan converts between degree spans and a radius
    /// using a spherical Earth.
    /// </summary>
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;

        public override bool Equals(object obj) => obj is Position p && Equals(p);

        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);

        public override string ToString() => FormattableString.Invariant($"{Latitude:0.######}, {Longitude:0.######}");
    }

    public struct Distance : IEquatable<Distance>
    {
        public const double MetersPerMile = 1609.344;
        public const double MetersPerKilometer = 1000.0;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Miles => Meters / MetersPerMile;

        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);


        public bool Equals(Distance other) => Meters == other.Meters;

        public override bool Equals(object obj) => obj is Distance d && Equals(d);

        public override int GetHashCode() => Meters.GetHashCode();

        public static bool operator ==(Distance left, Distance right) => left.Equals(right);

        public static bool operator !=(Distance left, Distance right) => !left.Equals(right);
    }

    public sealed class MapSpan
    {
        internal const double EarthRadiusMeters = 6371000.0;
        // One degree of latitude along a meridian, in kilometres.
        internal const double KilometersPerDegree = 2 * Math.PI * EarthRadiusMeters / 1000.0 / 360.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993216059187306E-05), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993216059187306E-05), 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public Distance Radius
        {
            get
            {
                double latKm = LatitudeDegrees * KilometersPerDegree;
                double lonKm = LongitudeDegrees * KilometersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180.0);
                return Distance.FromKilometers(Math.Min(latKm, lonKm) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = 2 * radius.Kilometers / KilometersPerDegree;
            double cos = Math.Cos(center.Latitude * Math.PI / 180.0);
            double lonDegrees = cos < 1e-9 ? 180.0 : latDegrees / cos;
            return new MapSpan(center, latDegrees, lonDegrees);
        }


        public override bool Equals(object obj) =>
            obj is MapSpan s && s.Center == Center && s.LatitudeDegrees == LatitudeDegrees && s.LongitudeDegrees == LongitudeDegrees;

        public override int GetHashCode() => HashCode.Combine(Center, LatitudeDegrees, LongitudeDegrees);
    }

    public class Pin : BindableObject
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), default(string));
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));

        public event EventHandler Clicked;

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public bool SendTap()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            return Clicked != null;
        }
    }

    public class Map : View, IEnumerable<Pin>
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
        public static readonly BindableProperty HasScrollEnabledProperty = BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);
        public static readonly BindableProperty HasZoomEnabledProperty = BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        private readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        private MapSpan visibleRegion;

        public Map()
        {
        }

        public Map(MapSpan region)
        {
            LastMoveToRegion = region;
        }

        public IList<Pin> Pins => pins;

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool HasScrollEnabled
        {
            get => (bool)GetValue(HasScrollEnabledProperty);
            set => SetValue(HasScrollEnabledProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        /// <summary>The region last requested with MoveToRegion (or the constructor), as the renderer would apply it.</summary>
        public MapSpan LastMoveToRegion { get; private set; }

        /// <summary>The region shown; null until a region was moved to (headless: the map shows exactly the requested region).</summary>
        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            internal set
            {
                if (Equals(visibleRegion, value))
                {
                    return;
                }
                visibleRegion = value;
                OnPropertyChanged(nameof(VisibleRegion));
            }
        }

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
            {
                throw new ArgumentNullException(nameof(mapSpan));
            }
            LastMoveToRegion = mapSpan;
            // Here VisibleRegion's setter raises PropertyChanged synchronously inside
            // MoveToRegion, and only when the new span differs by MapSpan.Equals. In Xamarin.Forms
            // the renderer sets VisibleRegion later, once the native map has moved.
            VisibleRegion = mapSpan;
        }

        public IEnumerator<Pin> GetEnumerator() => pins.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
