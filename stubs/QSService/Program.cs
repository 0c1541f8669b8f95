// Stand-in for the QS web service (InfoPortal/MDE service) the app talks to: ASP.NET Core minimal API with QSI request signatures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace QSService
{
    public sealed class Server : IDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:5080/";

        private readonly WebApplication app;

        /// <summary>The address the service listens on (with the real port when started on port 0), ending with '/'.</summary>
        public string Url { get; }

        public Store Store { get; }

        private Server(WebApplication app, Store store)
        {
            this.app = app;
            Store = store;
            Url = app.Urls.First().TrimEnd('/') + "/";
        }

        public static Server Start(string url, string dataFolder, bool protokoll = false)
        {
            var store = new Store(dataFolder);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            Endpunkte.Anlegen(app, store, protokoll);
            // Start and stop on the thread pool: the caller's thread may carry the app's main-loop SynchronizationContext.
            Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
            return new Server(app, store);
        }

        public void WaitForShutdown()
        {
            app.WaitForShutdown();
        }

        public void Dispose()
        {
            Task.Run(async () =>
            {
                await app.StopAsync();
                await app.DisposeAsync();
            }).GetAwaiter().GetResult();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = Environment.GetEnvironmentVariable("QSSERVICE_URL") ?? Server.DefaultUrl;
            var data = Environment.GetEnvironmentVariable("QSSERVICE_DATA") ?? "./qsservice-data";
            using (var server = Server.Start(url, data, true))
            {
                Console.WriteLine($"QSService listening on {server.Url} (data folder {Path.GetFullPath(data)})");
                server.WaitForShutdown();
            }
        }
    }

    internal static class Endpunkte
    {
        private const string Json = "application/json; charset=utf-8";

        private static IResult JsonAntwort(JsonNode inhalt) => Results.Text(inhalt.ToJsonString(), Json);

        private static IResult Fehler(int status, string meldung) => Results.Text(meldung, "text/plain; charset=utf-8", Encoding.UTF8, status);

        private static IResult MdeErgebnis(bool erfolg, string meldung, string ergebnis = null) =>
            JsonAntwort(new JsonObject { ["Success"] = erfolg, ["Message"] = meldung, ["Result"] = ergebnis });

        private static JsonNode Body(HttpContext ctx)
        {
            var bytes = (byte[])ctx.Items["body"];
            try
            {
                return bytes.Length == 0 ? null : JsonNode.Parse(bytes);
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        private static Benutzer Benutzer(HttpContext ctx) => ctx.Items["benutzer"] as Benutzer;

        private static int? Zahl(JsonNode n, string feld) => n?[feld] is JsonValue v && v.TryGetValue<int>(out var i) ? i : (int?)null;

        private static string Text(JsonNode n, string feld) => n?[feld] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

        private static IEnumerable<JsonNode> Elemente(JsonNode n, string feld) => (n?[feld] as JsonArray)?.Where(e => e != null) ?? Enumerable.Empty<JsonNode>();

        private static string DateiName(string pfad) => Path.GetFileName((pfad ?? "").Replace('\\', '/'));

        private static byte[] Inhalt(HttpContext ctx)
        {
            try
            {
                var text = Text(Body(ctx), "Content");
                return string.IsNullOrEmpty(text) ? null : Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>Checks "Authorization: QSI AppId:TokenId:Signature:Nonce:Timestamp" as the app's AuthorizationDelegating builds it.</summary>
        private static string PruefeSignatur(HttpContext ctx, Store store, byte[] body)
        {
            var header = ctx.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("QSI ", StringComparison.Ordinal))
            {
                return "Authorization QSI missing";
            }
            var teile = header.Substring(4).Split(':');
            if (teile.Length != 5 || teile[0] != store.AppId)
            {
                return "unknown application";
            }
            if (!long.TryParse(teile[4], out var zeit) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - zeit) > store.RequestMaxAlterSekunden)
            {
                return "request too old";
            }
            var schluessel = store.AppKey;
            if (teile[1].Length > 0)
            {
                var token = store.FindeToken(teile[1]);
                if (token == null)
                {
                    return "unknown or expired token";
                }
                schluessel = schluessel.Concat(Convert.FromBase64String(token.TokenKey)).ToArray();
                ctx.Items["benutzer"] = store.FindeBenutzer(token.Username);
            }
            var bodyHash = body.Length == 0 ? "" : Convert.ToBase64String(MD5.HashData(body));
            var uri = WebUtility.UrlEncode(ctx.Request.GetEncodedUrl()).ToLower();
            var daten = teile[0] + teile[1] + ctx.Request.Method + uri + teile[4] + teile[3] + bodyHash;
            var erwartet = HMACSHA256.HashData(schluessel, Encoding.UTF8.GetBytes(daten));
            byte[] gesendet;
            try
            {
                gesendet = Convert.FromBase64String(teile[2]);
            }
            catch (FormatException)
            {
                return "bad signature";
            }
            return CryptographicOperations.FixedTimeEquals(erwartet, gesendet) ? null : "bad signature";
        }

        public static void Anlegen(WebApplication app, Store store, bool protokoll)
        {
            var offen = new[] { "/api/User/Login", "/api/Compatibility/Check" };

            app.Use(async (ctx, next) =>
            {
                var ms = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(ms);
                var body = ms.ToArray();
                ctx.Items["body"] = body;
                var fehler = PruefeSignatur(ctx, store, body);
                if (fehler == null && Benutzer(ctx) == null && !offen.Contains(ctx.Request.Path.Value, StringComparer.OrdinalIgnoreCase))
                {
                    fehler = "login required";
                }
                if (fehler != null)
                {
                    ctx.Response.StatusCode = 401;
                    ctx.Response.ContentType = "text/plain; charset=utf-8";
                    await ctx.Response.WriteAsync(fehler);
                }
                else
                {
                    await next();
                }
                if (protokoll)
                {
                    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}{(fehler != null ? " " + fehler : "")}");
                }
            });

            // ---- user

            app.MapPost("/api/User/Login", (HttpContext ctx) =>
            {
                var anfrage = Body(ctx);
                var name = Text(anfrage, "Username");
                var passwort = Text(anfrage, "Password");
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(passwort))
                {
                    return Fehler(400, "Username and Password required");
                }
                var b = store.FindeBenutzer(name);
                if (b == null || !store.PasswortPruefen(b, passwort))
                {
                    return Fehler(401, "unknown user or wrong password");
                }
                var t = store.NeuesToken(b, Zahl(anfrage, "ClientId") ?? 0);
                return JsonAntwort(new JsonObject
                {
                    ["ID"] = t.ID,
                    ["UserID"] = t.UserID,
                    ["ApplicationID"] = 1,
                    ["ClientID"] = t.ClientID,
                    ["TokenId"] = t.TokenId.ToString(),
                    ["TokenKey"] = t.TokenKey,
                    ["ExpiryDateTime"] = t.ExpiryDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")
                });
            });

            app.MapPost("/api/User/UpdatePassword", (HttpContext ctx) =>
            {
                var anfrage = Body(ctx);
                var b = Benutzer(ctx);
                if (!string.Equals(Text(anfrage, "Username"), b.Username, StringComparison.OrdinalIgnoreCase))
                {
                    return Fehler(403, "password of another user");
                }
                var neu = Text(anfrage, "NewPassword");
                if (!store.PasswortPruefen(b, Text(anfrage, "OldPassword")) || string.IsNullOrWhiteSpace(neu) || neu.Length < 6)
                {
                    return JsonAntwort(JsonValue.Create(false));
                }
                store.PasswortSetzen(b, neu, ctx.Request.Headers.Authorization.ToString().Split(':')[1]);
                return JsonAntwort(JsonValue.Create(true));
            });

            app.MapGet("/api/Mitarbeiter/Get/{id:int}", (HttpContext ctx, int id) =>
            {
                if (id != Benutzer(ctx).MitarbeiterID)
                {
                    return Fehler(403, "not your Mitarbeiter record");
                }
                var ma = store.Mitarbeiter(id);
                return ma == null ? Fehler(404, "unknown Mitarbeiter") : JsonAntwort(ma);
            });

            // ---- master data

            app.MapGet("/api/{tabelle}/GetList", (HttpContext ctx, string tabelle) =>
            {
                var liste = store.Liste(tabelle, Benutzer(ctx));
                return liste == null ? Fehler(404, "unknown list " + tabelle) : JsonAntwort(liste);
            });

            // ---- compatibility

            app.MapGet("/api/Compatibility/Check", (string application, string version, string platform) =>
            {
                if (!Version.TryParse(version ?? "", out var v))
                {
                    return Fehler(400, "version required");
                }
                var eintrag = store.Seed("AppVersions").AsArray().FirstOrDefault(e =>
                    string.Equals(Text(e, "Application"), application, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(Text(e, "Platform"), platform, StringComparison.OrdinalIgnoreCase));
                var minimum = Version.Parse(Text(eintrag, "MinimumVersion") ?? "0.0");
                var aktuell = Text(eintrag, "CurrentVersion");
                return JsonAntwort(new JsonObject
                {
                    ["Compatibility"] = eintrag != null && v >= minimum,
                    ["Update"] = eintrag != null && v < Version.Parse(aktuell),
                    ["Updateversion"] = aktuell
                });
            });

            // ---- Kontrolle upload

            app.MapPost("/api/Kontrolle/Post", (HttpContext ctx) =>
            {
                var b = Benutzer(ctx);
                var dto = Body(ctx);
                if (dto == null)
                {
                    return Fehler(400, "Kontrolle missing");
                }
                var ma = store.Mitarbeiter(b.MitarbeiterID);
                var sprache = Zahl(ma, "LanguageID") ?? 1;
                if (!b.AuftraggeberIDs.Contains(Zahl(dto, "AuftraggeberID") ?? 0))
                {
                    return Fehler(403, store.Text("LanroRen.MeldungAuftraggeberEntzogen", sprache));
                }
                if (Zahl(dto, "MitarbeiterID") != b.MitarbeiterID)
                {
                    return MdeErgebnis(false, "MitarbeiterID does not belong to the user");
                }
                var fehlt = new List<string>();
                if (!store.Liste("BaustellenArt", b).Any(n => Zahl(n, "ID") == Zahl(dto, "BaustellenArtID"))) fehlt.Add("BaustellenArtID");
                if (!store.Liste("Firma", b).Any(n => Zahl(n, "ID") == Zahl(dto, "FirmaID"))) fehlt.Add("FirmaID");
                if (!Elemente(dto, "Ansprechpartner").Any()) fehlt.Add("Ansprechpartner");
                if (!Elemente(dto, "Rubriken").Any()) fehlt.Add("Rubriken");
                if (Elemente(dto, "Rubriken").Any(r => Zahl(r, "Abgeschlossen") != -1)) fehlt.Add("Rubriken not closed");
                if (string.IsNullOrWhiteSpace(Text(dto, "Datum"))) fehlt.Add("Datum");
                if (fehlt.Count > 0)
                {
                    return MdeErgebnis(false, "Kontrolle incomplete: " + string.Join(", ", fehlt));
                }
                var pageAddress = store.NeueKontrolle(dto, b);
                return MdeErgebnis(true, "Kontrolle " + pageAddress + " received", pageAddress);
            });

            app.MapPost("/api/Kontrolle/AddUnterschrift", (HttpContext ctx, string pageAddress, string personCategory) =>
            {
                var dto = store.LadeKontrolle(pageAddress, Benutzer(ctx), out var meta);
                if (dto == null)
                {
                    return Fehler(404, "unknown Kontrolle " + pageAddress);
                }
                if (personCategory != "AV" && personCategory != "QS")
                {
                    return MdeErgebnis(false, "personCategory must be AV or QS");
                }
                var bild = Inhalt(ctx);
                if (bild == null || bild.Length < 8 || bild[0] != 0x89 || bild[1] != (byte)'P')
                {
                    return MdeErgebnis(false, "signature is not a PNG picture");
                }
                store.SpeichereDatei(pageAddress, "Unterschrift_" + personCategory + ".png", bild);
                return MdeErgebnis(true, "signature " + personCategory + " received", pageAddress);
            });

            app.MapPost("/api/Kontrolle/AddKriteriumBild", (HttpContext ctx, string pageAddress, string fileName) =>
            {
                var dto = store.LadeKontrolle(pageAddress, Benutzer(ctx), out var meta);
                if (dto == null)
                {
                    return Fehler(404, "unknown Kontrolle " + pageAddress);
                }
                var name = DateiName(fileName);
                var bekannt = Elemente(dto, "Rubriken").SelectMany(r => Elemente(r, "Kriterien")).SelectMany(k => Elemente(k, "Files"))
                    .Any(f => DateiName(Text(f, "File")) == name);
                if (string.IsNullOrEmpty(name) || !bekannt)
                {
                    return MdeErgebnis(false, "picture " + name + " does not belong to the Kontrolle");
                }
                var bild = Inhalt(ctx);
                if (bild == null)
                {
                    return MdeErgebnis(false, "picture " + name + " is empty");
                }
                store.SpeichereDatei(pageAddress, Path.Combine("Bilder", name), bild);
                return MdeErgebnis(true, "picture " + name + " received", pageAddress);
            });

            app.MapPost("/api/Kontrolle/GenerateZusammenfassung", (HttpContext ctx, string pageAddress) =>
            {
                var b = Benutzer(ctx);
                var dto = store.LadeKontrolle(pageAddress, b, out var meta);
                if (dto == null)
                {
                    return Fehler(404, "unknown Kontrolle " + pageAddress);
                }
                var fehlt = new List<string>();
                if (!store.DateiVorhanden(pageAddress, "Unterschrift_QS.png")) fehlt.Add("signature QS");
                if (Zahl(dto, "UnterschriftAVFlag") == -1 && !store.DateiVorhanden(pageAddress, "Unterschrift_AV.png")) fehlt.Add("signature AV");
                var kriterien = Elemente(dto, "Rubriken").SelectMany(r => Elemente(r, "Kriterien")).ToList();
                fehlt.AddRange(kriterien.SelectMany(k => Elemente(k, "Files")).Select(f => DateiName(Text(f, "File")))
                    .Where(n => n.Length > 0 && !store.DateiVorhanden(pageAddress, Path.Combine("Bilder", n))).Select(n => "picture " + n));
                if (fehlt.Count > 0)
                {
                    return MdeErgebnis(false, "Kontrolle " + pageAddress + " incomplete: " + string.Join(", ", fehlt), pageAddress);
                }

                var katalog = store.Seed("BewertungsKriterium").AsArray();
                var rubriken = store.Seed("BewertungsRubrik").AsArray();
                var gruppen = store.Seed("BewertungsGruppe").AsArray();
                var maengel = new JsonArray();
                var abzug = new Dictionary<int, decimal>();
                foreach (var k in kriterien.Where(k => Zahl(k, "Maengel") == -1))
                {
                    var bk = katalog.FirstOrDefault(x => Zahl(x, "ID") == Zahl(k, "BewertungsKriteriumID"));
                    var rubrik = rubriken.FirstOrDefault(x => Zahl(x, "ID") == Zahl(bk, "BewertungsRubrikID"));
                    var gruppe = gruppen.FirstOrDefault(x => Zahl(x, "ID") == Zahl(rubrik, "BewertungsGruppeID"));
                    var punkte = k["Punkte"] is JsonValue p && p.TryGetValue<decimal>(out var d) ? d : 0m;
                    var nummer = Zahl(gruppe, "Nummer") ?? 0;
                    abzug[nummer] = (abzug.TryGetValue(nummer, out var summe) ? summe : 0m) + punkte;
                    maengel.Add(new JsonObject
                    {
                        ["Kennung"] = $"{nummer}.{Zahl(rubrik, "Nummer")}.{Zahl(bk, "Kennzahl"):D3}",
                        ["Bezeichnung"] = Text(bk, "Bezeichnung"),
                        ["Punkte"] = punkte,
                        ["Note"] = Text(k, "Note")
                    });
                }
                var auftraggeber = store.Seed("Auftraggeber").AsArray().FirstOrDefault(a => Zahl(a, "ID") == Zahl(dto, "AuftraggeberID"));
                var ergebnis = new JsonArray(gruppen.Select(g =>
                {
                    var nummer = Zahl(g, "Nummer") ?? 0;
                    var max = auftraggeber?["MaximumGruppe" + nummer] is JsonValue m && m.TryGetValue<decimal>(out var md) ? md : 0m;
                    var minus = abzug.TryGetValue(nummer, out var a) ? a : 0m;
                    return (JsonNode)new JsonObject { ["Gruppe"] = Text(g, "Bezeichnung"), ["Maximum"] = max, ["Abzug"] = minus, ["Ergebnis"] = Math.Max(0m, max - minus) };
                }).ToArray());
                var zusammenfassung = new JsonObject
                {
                    ["PageAddress"] = pageAddress,
                    ["Auftraggeber"] = Text(auftraggeber, "Bezeichnung"),
                    ["Datum"] = Text(dto, "Datum"),
                    ["AnzahlMaengel"] = maengel.Count,
                    ["Gruppen"] = ergebnis,
                    ["Maengel"] = maengel,
                    ["Erstellt"] = DateTime.UtcNow.ToString("o")
                };
                store.SpeichereDatei(pageAddress, "Zusammenfassung.json", Encoding.UTF8.GetBytes(zusammenfassung.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true })));
                meta["Zusammenfassung"] = true;
                store.SpeichereMeta(meta);
                return MdeErgebnis(true, $"Kontrolle {pageAddress}: {maengel.Count} Mängel", pageAddress);
            });

            app.MapPost("/api/Kontrolle/UpdateTransferStatus", (HttpContext ctx, string pageAddress, string status) =>
            {
                if (!Store.TransferStatus.Contains(status))
                {
                    return Fehler(400, "unknown status " + status);
                }
                var dto = store.LadeKontrolle(pageAddress, Benutzer(ctx), out var meta);
                if (dto == null)
                {
                    return Fehler(404, "unknown Kontrolle " + pageAddress);
                }
                if (status == "TRANSFERRED" && meta["Zusammenfassung"] == null)
                {
                    return Fehler(409, "Zusammenfassung missing");
                }
                meta["Status"] = status;
                store.SpeichereMeta(meta);
                return JsonAntwort(JsonValue.Create(true));
            });

            // ---- backups

            app.MapPost("/api/KontrolleSicherung/PostAll", (HttpContext ctx) =>
            {
                var b = Benutzer(ctx);
                if (!(Body(ctx) is JsonArray liste))
                {
                    return Fehler(400, "list of KontrolleSicherung expected");
                }
                foreach (var s in liste)
                {
                    if (Zahl(s, "MitarbeiterID") != b.MitarbeiterID)
                    {
                        return Fehler(403, "backup of another Mitarbeiter");
                    }
                    if (!Guid.TryParse(Text(s, "KontrolleSicherungID"), out _) || string.IsNullOrEmpty(Text(s, "Content")))
                    {
                        return Fehler(400, "KontrolleSicherungID and Content required");
                    }
                }
                foreach (var s in liste)
                {
                    store.SpeichereSicherung(s.DeepClone().AsObject(), b);
                }
                return JsonAntwort(JsonValue.Create(true));
            });

            app.MapGet("/api/KontrolleSicherung/Get", (HttpContext ctx) =>
                JsonAntwort(new JsonArray(store.Sicherungen(Benutzer(ctx)).Select(s => (JsonNode)s).ToArray())));

            app.MapDelete("/api/KontrolleSicherung/Delete/{id}", (HttpContext ctx, string id) =>
            {
                if (!Guid.TryParse(id, out _) || !store.LoescheSicherung(id, Benutzer(ctx)))
                {
                    return Fehler(404, "unknown backup " + id);
                }
                return JsonAntwort(JsonValue.Create(true));
            });
        }
    }
}
