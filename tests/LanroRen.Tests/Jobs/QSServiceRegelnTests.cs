using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.RestServiceConsumer;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;
using Xunit;

namespace LanroRen.Tests.Jobs
{
    [Collection("QSService")]
    public class QSServiceRegelnTests
    {
        private const string Login = "{\"Username\":\"pruefer@lanroren.example\",\"Password\":\"QS-Pruefer1\"}";

        private readonly QSServiceFixture server;

        public QSServiceRegelnTests(QSServiceFixture server)
        {
            this.server = server;
        }

        /// <summary>Sends a request signed as the app signs it; signed path/body may differ from the sent ones.</summary>
        private async Task<string> Senden(string pfad, string body, UserTokenModel token, string signierterPfad = null, string signierterBody = null, bool signieren = true)
        {
            var store = server.Server.Store;
            var client = new HttpClient { BaseAddress = new Uri(server.Url) };
            var anfrage = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, pfad);
            if (body != null)
            {
                anfrage.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            if (signieren)
            {
                var signiert = signierterBody == null ? anfrage.Content : new StringContent(signierterBody, Encoding.UTF8, "application/json");
                anfrage.Headers.Authorization = await new AuthorizationDelegating(store.AppId, Convert.ToBase64String(store.AppKey), token)
                    .AddAuthorizationHeader(client, signiert, signierterPfad ?? pfad, anfrage.Method);
            }
            var antwort = await client.SendAsync(anfrage);
            return (int)antwort.StatusCode + " " + await antwort.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task OnlyCorrectlySignedRequestsWithAValidTokenAreServed()
        {
            var anmeldung = await Senden("api/User/Login", Login, null);
            Assert.StartsWith("200 ", anmeldung);
            var token = JsonConvert.DeserializeObject<UserTokenModel>(anmeldung.Substring(4));
            Assert.StartsWith("200 ", await Senden("api/Firma/GetList", null, token));

            Assert.Equal("401 Authorization QSI missing", await Senden("api/User/Login", Login, null, signieren: false));
            Assert.Equal("401 bad signature", await Senden("api/User/Login", Login.Replace("}", ",\"ClientId\":14}"), null, signierterBody: Login));
            Assert.Equal("401 bad signature", await Senden("api/Auftraggeber/GetList", null, token, signierterPfad: "api/Firma/GetList"));
            Assert.Equal("401 login required", await Senden("api/Firma/GetList", null, null));

            var fremd = new UserTokenModel { TokenId = Guid.NewGuid(), TokenKey = token.TokenKey, ExpiryDateTime = token.ExpiryDateTime };
            Assert.Equal("401 unknown or expired token", await Senden("api/Firma/GetList", null, fremd));
            server.Server.Store.FindeToken(token.TokenId.ToString()).ExpiryDateTime = DateTime.UtcNow.AddSeconds(-1);
            Assert.Equal("401 unknown or expired token", await Senden("api/Firma/GetList", null, token));
        }

        [Fact]
        public void CompatibilityCheckAnswersFromTheVersionSettings()
        {
            var android = server.Server.Store.Seed("AppVersions").AsArray().First(e => (string)e["Platform"] == "Android");
            Func<string> letzteAktualisierung = () => new Datenbank<AppInfoModel>().Laden(a => a.AppInfoKey == AppInfoModel.AppInfoKeys.LastUpdate, false).Single().AppInfoValue;
            using (var telefon = new Telefon())
            {
                try
                {
                    telefon.AnmeldenUndLaden(server);
                    var vorher = letzteAktualisierung();
                    android["MinimumVersion"] = "1.1.0";
                    android["CurrentVersion"] = "1.1.0";

                    telefon.Do("tap init_button");
                    Assert.Contains("--- Alert: App-Update verfügbar:", telefon.WarteAuf("--- Alert"));
                    var screen = telefon.Do("answer Danke schön!");
                    Assert.Contains("--- Alert: Inkompatible App-Version: Die verwendete Version", screen);
                    telefon.Do("answer Danke schön!", "wait 1");
                    Assert.Equal(vorher, letzteAktualisierung());

                    android["MinimumVersion"] = "1.0.0";
                    telefon.Do("tap init_button");
                    Assert.Contains("--- Alert: App-Update verfügbar:", telefon.WarteAuf("--- Alert"));
                    telefon.Do("answer Danke schön!");
                    Assert.True(MainLoop.RunUntil(() => letzteAktualisierung() != vorher, TimeSpan.FromSeconds(30)));
                }
                finally
                {
                    android["MinimumVersion"] = "1.0.0";
                    android["CurrentVersion"] = "1.0.0";
                }
            }
        }
    }
}
