/*
 * Asks the web service whether the running app build is still usable and tells the user about the
 * answer through alert dialogs. CheckWithService maps the Xamarin.Forms runtime platform to an
 * AppVersions value. It sends that value with the string from the version property to the service,
 * then reads a CompatibilityResponseModel from the reply. It may show an update notice, an
 * incompatibility notice or both, and returns true only when no update is flagged and
 * compatibility holds. A null reply or any exception, including a missing main page for the
 * dialogs, ends in false.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using PCLCrypto;
using LanroRen.RestServiceConsumer;
using LanroRen.Utilites.Extensions;
using LanroRen.Utilites.Translation;
using QSShared.Models;
using Xamarin.Forms;

namespace LanroRen.Helpers
{
    public static class Compatibility
    {
        /// <summary>
        /// Versionskontrolle mit dem Webservice
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> CheckWithService()
        {
            try
            {
                // Platforms other than iOS, Android and UWP fall through to AppVersions.Unknown.
                var platform = string.Empty;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    platform = AppVersions.Ios;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    platform = AppVersions.Android;
                }
                else if (Device.RuntimePlatform == Device.UWP)
                {
                    platform = AppVersions.Windows;
                }
                else
                {
                    platform = AppVersions.Unknown;
                }

                // The version argument is the static property at the bottom of this class, built
                // from this assembly's name.
                var response = await new InfoPortalServiceConsumer().GetCheckCombatibilityWithService("App", version, platform);

                CompatibilityResponseModel result = null;

                // When there is no response, result stays null and the method returns false
                // without showing a dialog.
                if (response != null)
                {
                    result = await response.Content.ReadAsAsync<CompatibilityResponseModel>();
                }

                if (result != null)
                {
                    // Both alerts are awaited, so if both conditions hold the incompatibility
                    // notice appears only after the update notice is dismissed.
                    if (result.Update)
                    {
                        await Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.UpdateAvailable", "App-Update verfügbar"),
                            TranslationModule.GetInstance().Translate("LanroRen.AppVersionUpdateAvailable", "Eine neue Version Ihrer App steht zur Verfügung. Bitte aktualisieren Sie die App zeitnah."),
                            TranslationModule.GetInstance().Translate("LanroRen.ThankYou", "Danke schön!"));
                    }

                    if (!result.Compatibility)
                    {
                        await Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Incompatible", "Inkompatible App-Version"),
                            TranslationModule.GetInstance().Translate("LanroRen.AppVersionIncompatible", "Die verwendete Verison dieser Applikation ist nicht kompatibel mit dem Webservice. Bitte laden Sie die aktuellste Version Ihrer App."),
                            TranslationModule.GetInstance().Translate("LanroRen.ThankYou", "Danke schön!"));
                    }

                    // For example, Update true with Compatibility true returns false, and Update
                    // false with Compatibility true returns true.
                    return !result.Update && result.Compatibility;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Applikationsversion auslesen
        /// </summary>
        public static string version
        {
            get
            {
                var assemblyName = new AssemblyName(typeof(LanroRen.Helpers.Compatibility).GetTypeInfo().Assembly.FullName);
                var version = assemblyName.Version.Major + "." + assemblyName.Version.Minor + "." + assemblyName.Version.Build;

                return version;
            }
        }
    }
}
