/*
 * Reports the platform name and two versions: the display string taken from Compatibility.version,
 * and the four-part assembly version of the assembly that defines Compatibility.
 */
using System.Reflection;
using LanroRen.Helpers;
using LanroRen.Utilites;

[assembly: Xamarin.Forms.Dependency(typeof(LanroRen.Droid.VersionInfoDroid))]
namespace LanroRen.Droid
{
    /// <summary>
    ///     Version der App.
    /// </summary>
    public class VersionInfoDroid : IVersionInfo
    {
        public string GetPlatform()
        {
            return "Android";
        }

        public string GetVersionDisplay()
        {
            return Compatibility.version;
        }

        public string GetVersionInternal()
        {
            return typeof(Compatibility).GetTypeInfo().Assembly.GetName().Version.ToString();
        }
    }
}
