// Stand-in for Mono.Android: Android.Locations.Geocoder answering from a small address file (the nearest address).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
        private readonly List<string> lines = new List<string>();

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string FeatureName { get; set; }
        public string Locality { get; set; }
        public string SubLocality { get; set; }
        public string AdminArea { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }

        public int MaxAddressLineIndex => lines.Count - 1;

        public string GetAddressLine(int index) => index >= 0 && index < lines.Count ? lines[index] : null;

        internal void AddAddressLine(string line) => lines.Add(line);
    }

    /// <summary>Reverse geocoding from the address file: $LANROREN_ADDRESSES, else addresses.csv beside this assembly.
    /// Lines "lat;lon;street;number;postal code;city;district;state;country code". Answers the nearest address within 2 km.</summary>
    public sealed class Geocoder : Java.Lang.Object
    {
        private const double MaxDistanceKm = 2.0;

        public Geocoder(Context context)
        {
        }

        /// <summary>
        /// True only while the address file exists, while Android's Geocoder.IsPresent reports
        /// whether a geocoding backend is installed.
        /// </summary>
        public static bool IsPresent => File.Exists(FilePath);

        private static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("LANROREN_ADDRESSES");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "addresses.csv") : path;
            }
        }

        /// <summary>
        /// Answers from the file alone, nearest first and only within MaxDistanceKm, so a point
        /// more than 2 km from every line gives an empty list. Android queries its geocoding
        /// service instead.
        /// </summary>
        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            if (!IsPresent)
            {
                throw new Java.IO.IOException("Service not Available");
            }
            return File.ReadAllLines(FilePath)
                .Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(Parse)
                .Select(a => new { Address = a, Km = DistanceKm(latitude, longitude, a.Latitude, a.Longitude) })
                .Where(a => a.Km <= MaxDistanceKm)
                .OrderBy(a => a.Km)
                .Take(maxResults)
                .Select(a => a.Address)
                .ToList();
        }

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults)
        {
            return Task.Run(() => GetFromLocation(latitude, longitude, maxResults));
        }

        private static Address Parse(string line)
        {
            var f = line.Split(';');
            var address = new Address
            {
                Latitude = double.Parse(f[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(f[1], CultureInfo.InvariantCulture),
                Thoroughfare = f[2],
                SubThoroughfare = f[3],
                FeatureName = f[3].Length > 0 ? f[3] : f[2],
                PostalCode = f[4],
                Locality = f[5],
                SubLocality = f[6],
                AdminArea = f[7],
                CountryCode = f[8]
            };
            address.AddAddressLine($"{f[2]} {f[3]}, {f[4]} {f[5]}, {(f[8] == "DE" ? "Deutschland" : f[8])}".Replace(" ,", ","));
            return address;
        }

        private static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180;
            double a = Math.Pow(Math.Sin((lat2 - lat1) * r / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin((lon2 - lon1) * r / 2), 2);
            return 2 * 6371.0 * Math.Asin(Math.Sqrt(a));
        }
    }
}
