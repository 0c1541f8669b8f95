/*
 * Holds one static version string that any code can set or read.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroRen.Views.Settings
{

    internal static class VersionInfo
    {
        public static string Version { get; set; }
    }
}
