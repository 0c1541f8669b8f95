using System;
using System.IO;
using System.Reflection;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace LanroRen.Views.Popups
{
    /// <summary>
    ///     Popup mit einer Ja/Nein-Frage. Die Oberfläche wird aus einer eingebetteten XAML-Ressource geladen,
    ///     die Antwort ("Ok" oder "Nein") geht an den Callback.
    /// </summary>
    public class ConfirmPopupView : PopupPage
    {
        private readonly Action<string> callback;

        public ConfirmPopupView(PopUpModel model, string embeddedXamlResourceName, Action<string> callback)
        {
            this.callback = callback;
            string xamlString;
            // GetManifestResourceStream returns null when no embedded resource has this exact
            // name, and StreamReader then throws ArgumentNullException.
            using (var stream = typeof(ConfirmPopupView).GetTypeInfo().Assembly.GetManifestResourceStream(embeddedXamlResourceName))
            using (var reader = new StreamReader(stream))
            {
                xamlString = reader.ReadToEnd();
            }
            // The XAML is loaded before BindingContext is set, so the bindings it creates pick up
            // the model.
            this.LoadFromXaml(xamlString);
            BindingContext = model;
        }

        /// <summary>
        /// This handler is reached by its name in the loaded XAML, so renaming it requires the same
        /// change there.
        /// </summary>
        private void Ok_Clicked(object sender, EventArgs e)
        {
            Antworten("Ok");
        }

        private void Nein_Clicked(object sender, EventArgs e)
        {
            Antworten("Nein");
        }

        private async void Antworten(string antwort)
        {
            // The popup is closed before the callback runs, so the callback sees the page beneath
            // it on top.
            await Navigation.PopPopupAsync();
            callback?.Invoke(antwort);
        }
    }
}
