// Stand-in for Plugin.Geolocator 3.x: the device position from the setting LANROREN_GPS ("lat,lon"), default Munich.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(int timeoutMilliseconds = Timeout.Infinite, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        private static readonly Lazy<IGeolocator> implementation = new Lazy<IGeolocator>(() => new GeolocatorImplementation());

        public static IGeolocator Current => implementation.Value;
    }

    public class GeolocatorImplementation : IGeolocator
    {
        public const string PositionSetting = "LANROREN_GPS";

        public double DesiredAccuracy { get; set; } = 100;

        /// <summary>
        /// Both flags are fixed to true here, whereas the plugin reports whether the device has
        /// location hardware and whether location is switched on.
        /// </summary>
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => true;

        /// <summary>
        /// The timeout and heading flag are ignored, and Accuracy just echoes DesiredAccuracy; the
        /// plugin waits on the device's location provider.
        /// </summary>
        public Task<Position> GetPositionAsync(int timeoutMilliseconds = Timeout.Infinite, CancellationToken? token = null, bool includeHeading = false)
        {
            token?.ThrowIfCancellationRequested();

            double lat = 48.137, lon = 11.575;
            var setting = Environment.GetEnvironmentVariable(PositionSetting);
            if (!string.IsNullOrWhiteSpace(setting))
            {
                var teile = setting.Split(',');
                if (teile.Length != 2
                    || !double.TryParse(teile[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                    || !double.TryParse(teile[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
                {
                    throw new FormatException($"{PositionSetting} must be \"latitude,longitude\", e.g. 48.137,11.575");
                }
            }

            return Task.FromResult(new Position(lat, lon) { Timestamp = DateTimeOffset.Now, Accuracy = DesiredAccuracy });
        }
    }
}
