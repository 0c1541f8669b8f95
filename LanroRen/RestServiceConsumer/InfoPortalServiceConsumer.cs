/*
 * REST client for the web service. Each public method names a controller and action, and the
 * private Senden builds the relative URL from them, serialises any body to JSON, gets the
 * Authorization header from AuthorizationDelegating and sends the request. The base URL and token
 * come from the constructor or, failing that, from the registered ICredentialsService. Most
 * methods return the raw response for the caller to check. PostUserLoginInvoke, PostSicherungAll
 * and GetSicherung instead throw the HttpRequestException built by Fehler, and PostKontrolle
 * throws on 403.
 */
using LanroRen.Helpers.Providers;
using LanroRen.Models;
using LanroRen.Models.DTOs;
using LanroRen.PasswordManager;
using LanroRen.Utilites.Extensions;
using LanroRen.Utilites.Translation;
using Newtonsoft.Json;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanroRen.RestServiceConsumer
{
    /// <summary>
    /// REST-Client des QS-Webservices (InfoPortal). Jede Anfrage wird mit der QSI-Signatur (AuthorizationDelegating) versehen.
    /// </summary>
    public class InfoPortalServiceConsumer
    {
        private const string ApiPfad = "api/";

        /// <summary>
        /// One handler is shared by every request. Senden passes false for disposeHandler so that
        /// the clients it creates per call never dispose it.
        /// </summary>
        private static readonly HttpMessageHandler handler = new HttpClientHandler();

        private readonly string benutzername;

        /// <summary>
        /// When this is null, Senden falls back to the credentials service URL.
        /// </summary>
        private readonly string basisUrl;

        /// <summary>
        /// Kennung der App beim Webservice (Einstellung "AppId").
        /// </summary>
        public static string AppId
        {
            // Read from the app settings on each access; a built-in default is used while the
            // setting is absent.
            get { return CrossSettings.Current.GetValueOrDefault<string>(nameof(AppId), "d348744e-5c35-4e14-8d82-8dffe42b832f"); }
        }

        /// <summary>
        /// Schlüssel der App für die Signatur (Base64, Einstellung "AppKey").
        /// </summary>
        public static string AppKey
        {
            // Same fallback as AppId: the settings value if one is present, otherwise the built-in
            // default.
            get { return CrossSettings.Current.GetValueOrDefault<string>(nameof(AppKey), "rNx18L7azNykA+T/0gv+1wXJDjibaedFzjkfw9QsXJz="); }
        }

        public InfoPortalServiceConsumer(string username = null, string baseUrl = null)
        {
            benutzername = username;
            basisUrl = baseUrl;
        }

        /// <summary>
        /// Wrapper whose Content stream is handed to MemoryStreamJsonConverter when it is
        /// serialised as the JSON body.
        /// </summary>
        private class DateiInhalt
        {
            public Stream Content { get; set; }
        }

        /// <summary>
        /// Any method other than Delete, Post and Put, including Get, maps to GET.
        /// </summary>
        private static HttpMethod Methode(RequestMethod method)
        {
            switch (method)
            {
                case RequestMethod.Delete: return HttpMethod.Delete;
                case RequestMethod.Post: return HttpMethod.Post;
                case RequestMethod.Put: return HttpMethod.Put;
                default: return HttpMethod.Get;
            }
        }

        private async Task<HttpResponseMessage> Senden(RequestInfo info, object inhalt, bool mitToken, bool continueOnCapturedContext, params object[] werte)
        {
            var service = DependencyService.Get<ICredentialsService>();
            // Base URL precedence is the constructor argument, then the credentials service URL.
            // An empty result fails before anything is sent.
            var url = (basisUrl ?? service?.URL ?? "").Trim();
            if (url.Length == 0)
            {
                throw new HttpRequestException("No web service URL");
            }
            // The trailing slash matters: when a relative path is resolved against a base URI, a
            // last segment without a slash would be replaced instead of kept.
            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            var pfad = ApiPfad + info.controllerName + "/" + info.actionName;
            var start = 0;
            // With firstParamId set, the first value becomes an escaped path segment; for example,
            // the value 42 gives api/Mitarbeiter/Get/42. Query names then start at index 1.
            if (info.firstParamId && werte.Length > 0)
            {
                pfad += "/" + Uri.EscapeDataString(Convert.ToString(werte[0], CultureInfo.InvariantCulture));
                start = 1;
            }
            if (info.paramNames != null)
            {
                // Each name takes the value at the same position after the optional id, formatted
                // with the invariant culture and escaped. There must be at least as many values as
                // names, and a null value is sent as empty. Example: names pageAddress and status
                // with values p and s give ?pageAddress=p&status=s.
                pfad += "?" + string.Join("&", info.paramNames.Select((name, i) =>
                    name + "=" + Uri.EscapeDataString(Convert.ToString(werte[start + i], CultureInfo.InvariantCulture) ?? "")));
            }

            // A new client is created per call over the shared handler, with a 60-second timeout.
            var client = new HttpClient(handler, false) { BaseAddress = new Uri(url), Timeout = TimeSpan.FromSeconds(60) };
            var anfrage = new HttpRequestMessage(Methode(info.method), pfad);
            anfrage.Headers.Accept.Add(info.formatHeader);
            if (inhalt != null)
            {
                // The body is built before signing because AddAuthorizationHeader receives the
                // content together with the path and method.
                anfrage.Content = new StringContent(JsonConvert.SerializeObject(inhalt, new MemoryStreamJsonConverter()), Encoding.UTF8, "application/json");
            }
            // A token is attached only when mitToken is set, so login and the compatibility check
            // send none.
            var token = mitToken ? service?.Token : null;
            anfrage.Headers.Authorization = await new AuthorizationDelegating(AppId, AppKey, token)
                .AddAuthorizationHeader(client, anfrage.Content, pfad, anfrage.Method).ConfigureAwait(continueOnCapturedContext);
            return await client.SendAsync(anfrage).ConfigureAwait(continueOnCapturedContext);
        }

        /// <summary>
        /// Shorthand for authenticated calls whose continuations do not return to the captured
        /// context.
        /// </summary>
        private Task<HttpResponseMessage> Senden(RequestInfo info, object inhalt, params object[] werte)
        {
            return Senden(info, inhalt, true, false, werte);
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so callers write throw await. The response
        /// body is read so the message carries the status code, reason phrase and server text.
        /// </summary>
        private static async Task<Exception> Fehler(HttpResponseMessage antwort)
        {
            var text = await antwort.Content.ReadAsStringAsync().ConfigureAwait(false);
            return new HttpRequestException($"{(int)antwort.StatusCode} {antwort.ReasonPhrase}: {text}");
        }

        // ---- Anmeldung und Benutzer

        public Task<HttpResponseMessage> PostUserLogin(ValidateUserModel model, bool continueOnCapturedContext = true)
        {
            return Senden(new RequestInfo("User", "Login", RequestMethod.Post), model, false, continueOnCapturedContext);
        }

        public async Task<UserTokenModel> PostUserLoginInvoke(ValidateUserModel model)
        {
            var antwort = await PostUserLogin(model, false);
            // A non-success status and an empty body both end in the exception from Fehler.
            var token = antwort.IsSuccessStatusCode ? await antwort.Content.ReadAsAsync<UserTokenModel>() : null;
            if (token == null)
            {
                throw await Fehler(antwort);
            }
            return token;
        }

        public Task<HttpResponseMessage> UpdatePassword(UpdatePasswordModel model)
        {
            return Senden(new RequestInfo("User", "UpdatePassword", RequestMethod.Post), model);
        }

        public Task<HttpResponseMessage> GetMitarbeiter(int userId)
        {
            return Senden(new RequestInfo("Mitarbeiter", "Get", RequestMethod.Get, true), null, userId);
        }

        public Task<HttpResponseMessage> GetCheckCombatibilityWithService(string application, string version, string platform)
        {
            // The two bool arguments select the longer overload, so no user token is sent, and the
            // three values fill the three query names in order.
            return Senden(new RequestInfo("Compatibility", "Check", RequestMethod.Get, false, new[] { "application", "version", "platform" }), null, false, false, application, version, platform);
        }

        // ---- Stammdaten

        /// <summary>
        /// Lädt die Liste einer Stammdatentabelle (z.B. "Auftraggeber", "KriterienKatalog", "LabelUebersetzung").
        /// </summary>
        public Task<HttpResponseMessage> GetList(string controllerName)
        {
            // GetList is the action for every table; controllerName alone picks which table is
            // returned.
            return Senden(new RequestInfo(controllerName, "GetList", RequestMethod.Get), null);
        }

        public Task<HttpResponseMessage> GetAuftraggeberList() => GetList("Auftraggeber");

        public Task<HttpResponseMessage> GetBaustellenArtList() => GetList("BaustellenArt");

        public Task<HttpResponseMessage> GetFirmaList() => GetList("Firma");

        public Task<HttpResponseMessage> GetKontrollArtList() => GetList("KontrollArt");

        public Task<HttpResponseMessage> GetVerrechnungsPositionList() => GetList("VerrechnungsPosition");

        public Task<HttpResponseMessage> GetAnsprechpartnerList() => GetList("Ansprechpartner");

        // ---- Übertragung einer Kontrolle

        public async Task<HttpResponseMessage> PostKontrolle(KontrolleDTO kontrolle)
        {
            var antwort = await Senden(new RequestInfo("Kontrolle", "Post", RequestMethod.Post), kontrolle);
            // A 403 becomes an exception whose text is the translated MeldungAuftraggeberEntzogen
            // message. Every other status is returned for the caller to inspect.
            if (antwort.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new HttpRequestException(TranslationModule.GetInstance().Translate("LanroRen.MeldungAuftraggeberEntzogen", "MeldungAuftraggeberEntzogen"));
            }
            return antwort;
        }

        public async Task<HttpResponseMessage> AddKontrolleUnterschrift(string pageAddress, string personCategory, Stream bild)
        {
            // The method takes ownership of bild: it is disposed once the send finishes or fails.
            using (bild)
            {
                return await Senden(new RequestInfo("Kontrolle", "AddUnterschrift", RequestMethod.Post, false, new[] { "pageAddress", "personCategory" }),
                    new DateiInhalt { Content = bild }, pageAddress, personCategory);
            }
        }

        public async Task<HttpResponseMessage> AddKriteriumBild(string pageAddress, string fileName, Stream bild)
        {
            using (bild)
            {
                return await Senden(new RequestInfo("Kontrolle", "AddKriteriumBild", RequestMethod.Post, false, new[] { "pageAddress", "fileName" }),
                    new DateiInhalt { Content = bild }, pageAddress, fileName);
            }
        }

        public Task<HttpResponseMessage> GenerateZusammenfassung(string pageAddress)
        {
            return Senden(new RequestInfo("Kontrolle", "GenerateZusammenfassung", RequestMethod.Post, false, new[] { "pageAddress" }), null, pageAddress);
        }

        public Task<HttpResponseMessage> UpdateTransferStatus(string pageAddress, string status)
        {
            return Senden(new RequestInfo("Kontrolle", "UpdateTransferStatus", RequestMethod.Post, false, new[] { "pageAddress", "status" }), null, pageAddress, status);
        }

        // ---- Sicherungen auf dem Server

        public async Task PostSicherungAll(List<KontrolleSicherungModel> sicherungen)
        {
            var antwort = await Senden(new RequestInfo("KontrolleSicherung", "PostAll", RequestMethod.Post), sicherungen);
            if (!antwort.IsSuccessStatusCode)
            {
                throw await Fehler(antwort);
            }
        }

        public async Task<List<KontrolleSicherungModel>> GetSicherung()
        {
            var antwort = await Senden(new RequestInfo("KontrolleSicherung", "Get", RequestMethod.Get), null);
            if (!antwort.IsSuccessStatusCode)
            {
                throw await Fehler(antwort);
            }
            // A null body comes back as an empty list rather than null.
            return await antwort.Content.ReadAsAsync<List<KontrolleSicherungModel>>() ?? new List<KontrolleSicherungModel>();
        }

        public Task<HttpResponseMessage> DeleteSicherung(string kontrolleSicherungID)
        {
            // The response is returned unchecked, leaving the caller to decide how to treat
            // failures.
            return Senden(new RequestInfo("KontrolleSicherung", "Delete", RequestMethod.Delete, true), null, kontrolleSicherungID);
        }
    }
}
