/*
 * Splash-screen view model that, when its command runs, makes sure a login token is on hand and
 * then loads server data into the local database. A token missing from the credentials service, or
 * one past its expiry, is replaced by a login request using the stored username and password. The
 * token's user ID then selects which employee record is fetched, followed by six lookup lists,
 * each requested, read and stored in turn. Any response or body that comes back null skips only
 * that item's storing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

using LanroRen.ViewModels;
using LanroRen.Views.Splash;
using System.Net.Http;
using LanroRen.Models;
using LanroRen.Utilites.Extensions;


namespace LanroRen.Views.Splash
{
    class SplashScreenViewModel : BasisViewModel
    {
        /// <summary>
        /// Set only in the constructor, where it is bound to DoInitialize.
        /// </summary>
        public ICommand InitializeCommand {private set; get;}

        private string _debug = null;

        /// <summary>
        /// Supplies username, password and the cached token; DoInitialize both reads and writes the
        /// token through it.
        /// </summary>
        private PasswordManager.ICredentialsService service;
        /// <summary>
        /// Built once with the username as it stood at construction, so a later username change
        /// does not reach this consumer.
        /// </summary>
        private RestServiceConsumer.InfoPortalServiceConsumer ipsc;

        public SplashScreenViewModel()
        {
            // Resolved through Xamarin's DependencyService, so a platform implementation must be
            // registered before this view model is created.
            service = DependencyService.Get<PasswordManager.ICredentialsService>();
            ipsc = new RestServiceConsumer.InfoPortalServiceConsumer(service.Username);

            InitializeCommand = new Command(DoInitialize);
        }

        public string Debug
        {
            get { return _debug; }
            // The property name given to SetzeEigenschaft is taken from the translation module
            // instead of a literal.
            set { SetzeEigenschaft(ref _debug, value, Utilites.Translation.TranslationModule.GetInstance().Translate("LanroRen.Debug", "Debug")); }
        }

        public async void DoInitialize()
        {
            var nav = Xamarin.Forms.Application.Current.MainPage.Navigation;

            HttpResponseMessage msg = null;

            var token = service.Token;
            // Expiry is compared with UtcNow, so ExpiryDateTime is treated as UTC; a token
            // expiring at 10:00 UTC is renewed from just after 10:00 on.
            if (token == null || token.ExpiryDateTime < DateTime.UtcNow)
            {
                // da noch kein token gespeichert ist - token vom server anfordern
                HttpResponseMessage msgTokenUpdate = await ipsc.PostUserLogin(new Helpers.Providers.ValidateUserModel()
                {
                    Username = service.Username,
                    Password = service.Password,
                    ClientId = 14
                }).ConfigureAwait(false);

                token = await msgTokenUpdate.Content.ReadAsAsync<UserTokenModel>().ConfigureAwait(false);
                // The result is stored before the null check, so a null token is cached too and
                // the next run requests a new one.
                service.Token = token;
                if (token == null)
                {
                    return;
                }
            }

            // Needs token.UserID, which is why the token step must come first.
            msg = await ipsc.GetMitarbeiter(token.UserID).ConfigureAwait(false);
            MitarbeiterModel ma = null;

            if (msg != null)
            {
                ma = await msg.Content.ReadAsAsync<MitarbeiterModel>().ConfigureAwait(false);

                if (ma != null)
                {
                    // A new Datenbank instance is made for each model type stored.
                    Data.Datenbank<MitarbeiterModel> data = new Data.Datenbank<MitarbeiterModel>();
                    data.Hinzufuegen(ma);
                }
            }

            // The remaining lists are fetched one after another, each awaited before the next
            // request starts.
            msg = await ipsc.GetAuftraggeberList().ConfigureAwait(false);
            if (msg != null)
            {
                List<AuftraggeberModel> list = await msg.Content.ReadAsAsync<List<AuftraggeberModel>>().ConfigureAwait(false);
                if (list != null)
                {
                    Data.Datenbank<AuftraggeberModel> data = new Data.Datenbank<AuftraggeberModel>();
                    data.Hinzufuegen(list);
                }
            }

            msg = await ipsc.GetBaustellenArtList().ConfigureAwait(false);
            if (msg != null)
            {
                List<BaustellenArtModel> list = await msg.Content.ReadAsAsync<List<BaustellenArtModel>>().ConfigureAwait(false);
                if (list != null)
                {
                    Data.Datenbank<BaustellenArtModel> data = new Data.Datenbank<BaustellenArtModel>();
                    data.Hinzufuegen(list);
                }
            }

            msg = await ipsc.GetFirmaList().ConfigureAwait(false);
            if (msg != null)
            {
                List<FirmaModel> list = await msg.Content.ReadAsAsync<List<FirmaModel>>().ConfigureAwait(false);
                if (list != null)
                {
                    Data.Datenbank<FirmaModel> data = new Data.Datenbank<FirmaModel>();
                    data.Hinzufuegen(list);
                }
            }

            msg = await ipsc.GetKontrollArtList().ConfigureAwait(false);
            if (msg != null)
            {
                List<KontrollArtModel> list = await msg.Content.ReadAsAsync<List<KontrollArtModel>>().ConfigureAwait(false);
                if (list != null)
                {
                    Data.Datenbank<KontrollArtModel> data = new Data.Datenbank<KontrollArtModel>();
                    data.Hinzufuegen(list);
                }
            }

            msg = await ipsc.GetVerrechnungsPositionList().ConfigureAwait(false);
            if (msg != null)
            {
                List<VerrechnungsPositionModel> list = await msg.Content.ReadAsAsync<List<VerrechnungsPositionModel>>().ConfigureAwait(false);
                if (list != null)
                {
                    Data.Datenbank<VerrechnungsPositionModel> data = new Data.Datenbank<VerrechnungsPositionModel>();
                    data.Hinzufuegen(list);
                }
            }

            // The contact list is the last step; nothing runs after it is stored.
            msg = await ipsc.GetAnsprechpartnerList().ConfigureAwait(false);
            if (msg != null)
            {
                List<AnsprechpartnerModel> list = await msg.Content.ReadAsAsync<List<AnsprechpartnerModel>>().ConfigureAwait(false);
                if (list != null)
                {
                    Data.Datenbank<AnsprechpartnerModel> data = new Data.Datenbank<AnsprechpartnerModel>();
                    data.Hinzufuegen(list);
                }
            }
        }
    }
}
