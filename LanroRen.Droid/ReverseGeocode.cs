/*
 * Implements IReverseGeocode for Android through the Xamarin.Forms dependency service. It asks the
 * platform Geocoder for at most one address at the given coordinates and maps that address's
 * fields onto an Addresse. Null or blank parts become empty strings, and the method returns null
 * when the geocoder yields nothing.
 */
using Android.Locations;
using LanroRen.Utilites.ReverseGeocode;
using LanroRen.Utilites.ReverseGeocode.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(LanroRen.Droid.ReverseGeocode))]
namespace LanroRen.Droid
{
    public class ReverseGeocode : IReverseGeocode
    {
        public async Task<Addresse> ReverseGeoCodeLatLonAsync(double lat, double lon)
        {
            var adressList = await new Geocoder(Forms.Context).GetFromLocationAsync(lat, lon, 1);
            if(adressList!=null && adressList.Any())
            {
                Addresse adresse = new Addresse();
                var adr = adressList[0];
                // With a street, Name is street plus house number (for example "Main St" and "5"
                // give "Main St 5"). Without a street it is the feature name, or empty if that is
                // missing too.
                adresse.Name = adr.Thoroughfare != null ? adr.Thoroughfare + (string.IsNullOrEmpty(adr.SubThoroughfare) ? "" : " " + adr.SubThoroughfare) : string.IsNullOrEmpty(adr.FeatureName) ? "" : adr.FeatureName;
                if (adr.MaxAddressLineIndex > 0)
                {
                    adresse.Anschrift1 = adr.GetAddressLine(0);
                }
                else
                {
                    adresse.Anschrift1 = adresse.Name;
                }
                adresse.Ort = string.IsNullOrWhiteSpace(adr.Locality)?"":adr.Locality;
                // The sub-locality is added in parentheses: "Berlin" and "Mitte" give "Berlin
                // (Mitte)", and an empty locality gives " (Mitte)".
                if(!string.IsNullOrWhiteSpace(adr.SubLocality))
                    adresse.Ort = $"{adresse.Ort} ({adr.SubLocality})";
                adresse.Province = string.IsNullOrWhiteSpace(adr.AdminArea)?"":adr.AdminArea;
                adresse.PLZ = string.IsNullOrWhiteSpace(adr.PostalCode)?"":adr.PostalCode;
                adresse.Country = string.IsNullOrWhiteSpace(adr.CountryCode)?"":adr.CountryCode;
                return adresse;
            }
            return null;
        }
    }
}
