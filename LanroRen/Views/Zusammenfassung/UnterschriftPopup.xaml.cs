/*
 * Captures a signature on a pad inside a popup that background taps cannot dismiss. On confirm, a
 * non-blank signature is exported as a PNG stream and stored through the ISaveAndLoad dependency
 * service, which returns the value kept in ImageSource. Callers read HasBlankSignature,
 * ImageStream and ImageSource once the popup closes.
 */
using System;
using System.IO;
using LanroRen.Utilites;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroRen.Views.Zusammenfassung
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnterschriftPopup : PopupPage
    {
        /// <summary>
        /// Set on every confirm tap; when true, ImageStream and ImageSource keep their earlier
        /// values, null if never set.
        /// </summary>
        public bool HasBlankSignature;
        private int kontrolleID;
        private string _postFix;

        public string ImageSource { get; set; }
      
        public Stream ImageStream { get; set; }

        public UnterschriftPopup(int kontrolleID, string postFix)
        {
            this.kontrolleID = kontrolleID;
            this._postFix = postFix;
            InitializeComponent();
            if ("UWP" == Xamarin.Forms.Device.RuntimePlatform)
            {
                frame.InputTransparent = true;
                unterschriftPad.ClearText = "";
            }
            
        }

        protected override bool OnBackgroundClicked()
        {
            //Jetzt kann nicht einfach geschlossen werden.
            return false;
        }

        private async void Loeschen_Tapped(object sender, EventArgs e)
        {
            unterschriftPad.Clear();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                HasBlankSignature = unterschriftPad.IsBlank;
                if (!HasBlankSignature)
                {
                    {
                        ImageStream = await unterschriftPad.GetImageStreamAsync(SignatureImageFormat.Png);
                        // The stored name joins ID and postfix, so ID 12 with postfix "_a" gives
                        // "12_a".
                        ImageSource = Xamarin.Forms.DependencyService.Get<ISaveAndLoad>()
                                      .SaveAndReplaceStream(this.kontrolleID.ToString() + this._postFix, this.ImageStream);
                    }
                }

                // Closes every open popup, not only this one.
                await Navigation.PopAllPopupAsync(true);
            }
            catch (Exception ex)
            {
                // On failure the popup stays open, so the user can retry.
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }
    }
}
