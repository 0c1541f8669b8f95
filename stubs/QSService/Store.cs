// Stand-in for the QS web service: master data from seed.json, users, tokens, Kontrollen and backups in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace QSService
{
    public class Benutzer
    {
        public string Username { get; set; }
        public string Salt { get; set; }
        public string PasswordHash { get; set; }
        public int MitarbeiterID { get; set; }
        public List<int> AuftraggeberIDs { get; set; } = new List<int>();
    }

    public class Token
    {
        public int ID { get; set; }
        public Guid TokenId { get; set; }
        public string TokenKey { get; set; }
        public string Username { get; set; }
        public int UserID { get; set; }
        public int ClientID { get; set; }
        public DateTime ExpiryDateTime { get; set; }
    }

    public class Store
    {
        public static readonly string[] TransferStatus = { "NEW", "IN_TRANSFER", "TRANSFERRED", "TRANSFER_FAILED", "TRANSFER_CANCELATION" };

        private readonly object sperre = new object();
        private readonly string ordner;
        private readonly JsonObject seed;
        private List<Benutzer> benutzer;
        private List<Token> tokens;

        public string AppId { get; }
        public byte[] AppKey { get; }
        public int TokenMinuten { get; }
        public int RequestMaxAlterSekunden { get; }

        public Store(string dataFolder)
        {
            ordner = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(ordner);
            using (var s = typeof(Store).Assembly.GetManifestResourceStream("QSService.seed.json"))
            {
                seed = JsonNode.Parse(s).AsObject();
            }
            var settings = seed["Settings"];
            AppId = Environment.GetEnvironmentVariable("QSSERVICE_APPID") ?? (string)settings["AppId"];
            AppKey = Convert.FromBase64String(Environment.GetEnvironmentVariable("QSSERVICE_APPKEY") ?? (string)settings["AppKey"]);
            TokenMinuten = (int)settings["TokenLifetimeMinutes"];
            RequestMaxAlterSekunden = (int)settings["RequestMaxAgeSeconds"];

            benutzer = Lesen<List<Benutzer>>("users.json") ?? System.Text.Json.JsonSerializer.Deserialize<List<Benutzer>>(seed["Users"]);
            tokens = Lesen<List<Token>>("tokens.json") ?? new List<Token>();
            Schreiben("users.json", benutzer);
        }

        private T Lesen<T>(string datei) where T : class
        {
            var pfad = Path.Combine(ordner, datei);
            return File.Exists(pfad) ? System.Text.Json.JsonSerializer.Deserialize<T>(File.ReadAllText(pfad)) : null;
        }

        private void Schreiben(string datei, object inhalt)
        {
            var pfad = Path.Combine(ordner, datei);
            Directory.CreateDirectory(Path.GetDirectoryName(pfad));
            File.WriteAllText(pfad, System.Text.Json.JsonSerializer.Serialize(inhalt, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
        }

        private static string Hash(string passwort, string salt)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passwort), Convert.FromBase64String(salt), 10000, HashAlgorithmName.SHA256, 32));
        }

        // ---- users and tokens

        public Benutzer FindeBenutzer(string username)
        {
            lock (sperre)
            {
                return benutzer.FirstOrDefault(b => string.Equals(b.Username, username, StringComparison.OrdinalIgnoreCase));
            }
        }

        public bool PasswortPruefen(Benutzer b, string passwort)
        {
            return b != null && passwort != null && CryptographicOperations.FixedTimeEquals(
                Convert.FromBase64String(Hash(passwort, b.Salt)), Convert.FromBase64String(b.PasswordHash));
        }

        /// <summary>Sets the password and, as a password change does, ends the user's sessions (all but the one that changed it).</summary>
        public void PasswortSetzen(Benutzer b, string passwort, string behaltenesToken = null)
        {
            lock (sperre)
            {
                b.Salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
                b.PasswordHash = Hash(passwort, b.Salt);
                Schreiben("users.json", benutzer);
                tokens.RemoveAll(t => t.Username == b.Username && t.TokenId.ToString() != behaltenesToken);
                Schreiben("tokens.json", tokens);
            }
        }

        public Token NeuesToken(Benutzer b, int clientId)
        {
            lock (sperre)
            {
                tokens.RemoveAll(t => t.ExpiryDateTime < DateTime.UtcNow);
                var token = new Token
                {
                    ID = tokens.Select(t => t.ID).DefaultIfEmpty(0).Max() + 1,
                    TokenId = Guid.NewGuid(),
                    TokenKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
                    Username = b.Username,
                    UserID = b.MitarbeiterID,
                    ClientID = clientId,
                    ExpiryDateTime = DateTime.UtcNow.AddMinutes(TokenMinuten)
                };
                tokens.Add(token);
                Schreiben("tokens.json", tokens);
                return token;
            }
        }

        public Token FindeToken(string tokenId)
        {
            lock (sperre)
            {
                return tokens.FirstOrDefault(t => t.TokenId.ToString() == tokenId && t.ExpiryDateTime >= DateTime.UtcNow);
            }
        }

        // ---- master data

        public JsonNode Seed(string name)
        {
            return seed[name];
        }

        private static int? Zahl(JsonNode n, string feld)
        {
            return n?[feld] is JsonValue v && v.TryGetValue<int>(out var i) ? i : (int?)null;
        }

        public JsonObject Mitarbeiter(int id)
        {
            return seed["Mitarbeiter"].AsArray().FirstOrDefault(m => Zahl(m, "ID") == id)?.DeepClone().AsObject();
        }

        public string Text(string key, int languageId)
        {
            var texte = seed["Labels"][key];
            return (string)(texte?[languageId.ToString()] ?? texte?["1"]) ?? key;
        }

        /// <summary>The rows of one table as the user may see them, or null for an unknown table.</summary>
        public JsonArray Liste(string tabelle, Benutzer b)
        {
            var ag = b.AuftraggeberIDs;
            Func<string, IEnumerable<JsonNode>> alle = t => seed[t].AsArray();
            Func<JsonNode, bool> vomAuftraggeber = n => ag.Contains(Zahl(n, "AuftraggeberID") ?? 0);
            IEnumerable<JsonNode> zeilen;
            switch (tabelle)
            {
                case "Auftraggeber":
                    zeilen = alle(tabelle).Where(n => ag.Contains(Zahl(n, "ID") ?? 0));
                    break;
                case "FirmaBaustellenArt":
                case "Ansprechpartner":
                case "KontrollArt":
                case "VerrechnungsPosition":
                case "KriterienKatalog":
                case "AuftraggeberModules":
                case "Location":
                    zeilen = alle(tabelle).Where(vomAuftraggeber);
                    break;
                case "ClientFieldLabel":
                    zeilen = alle(tabelle).Where(n => ag.Contains(Zahl(n, "ClientID") ?? 0));
                    break;
                case "BaustellenArt":
                    var arten = alle("FirmaBaustellenArt").Concat(alle("KriterienKatalog")).Where(vomAuftraggeber).Select(n => Zahl(n, "BaustellenArtID")).ToList();
                    zeilen = alle(tabelle).Where(n => arten.Contains(Zahl(n, "ID")));
                    break;
                case "Firma":
                    var firmen = alle("FirmaBaustellenArt").Where(vomAuftraggeber).Select(n => Zahl(n, "FirmaID")).ToList();
                    zeilen = alle(tabelle).Where(n => firmen.Contains(Zahl(n, "ID")));
                    break;
                case "BewertungsGruppe":
                case "BewertungsRubrik":
                case "BewertungsKriterium":
                case "EskalationsStufe":
                case "FieldLabel":
                case "Modules":
                case "Language":
                    zeilen = alle(tabelle);
                    break;
                case "Label":
                    zeilen = seed["Labels"].AsObject().Select((kv, i) => (JsonNode)new JsonObject { ["ID"] = i + 1, ["Bezeichnung"] = kv.Key });
                    break;
                case "LabelUebersetzung":
                    var liste = new List<JsonNode>();
                    int labelId = 0;
                    foreach (var kv in seed["Labels"].AsObject())
                    {
                        labelId++;
                        foreach (var text in kv.Value.AsObject())
                        {
                            liste.Add(new JsonObject { ["ID"] = liste.Count + 1, ["LabelID"] = labelId, ["LanguageID"] = int.Parse(text.Key), ["Uebersetzung"] = (string)text.Value });
                        }
                    }
                    zeilen = liste;
                    break;
                default:
                    return null;
            }
            return new JsonArray(zeilen.Select(n => n.DeepClone()).ToArray());
        }

        // ---- Kontrollen

        private string KontrolleOrdner(string pageAddress)
        {
            return Path.Combine(ordner, "kontrollen", pageAddress);
        }

        public string NeueKontrolle(JsonNode dto, Benutzer b)
        {
            lock (sperre)
            {
                var basis = Path.Combine(ordner, "kontrollen");
                Directory.CreateDirectory(basis);
                var nummer = Directory.GetDirectories(basis).Length + 1;
                var pageAddress = $"{DateTime.Now:yyyy}-{nummer:D5}";
                while (Directory.Exists(KontrolleOrdner(pageAddress)))
                {
                    pageAddress = $"{DateTime.Now:yyyy}-{++nummer:D5}";
                }
                Directory.CreateDirectory(KontrolleOrdner(pageAddress));
                File.WriteAllText(Path.Combine(KontrolleOrdner(pageAddress), "kontrolle.json"), dto.ToJsonString());
                var meta = new JsonObject { ["PageAddress"] = pageAddress, ["Username"] = b.Username, ["MitarbeiterID"] = b.MitarbeiterID, ["Status"] = "IN_TRANSFER", ["Eingang"] = DateTime.UtcNow.ToString("o") };
                File.WriteAllText(Path.Combine(KontrolleOrdner(pageAddress), "meta.json"), meta.ToJsonString());
                return pageAddress;
            }
        }

        /// <summary>The stored Kontrolle (DTO) of the user, or null.</summary>
        public JsonNode LadeKontrolle(string pageAddress, Benutzer b, out JsonObject meta)
        {
            meta = null;
            if (string.IsNullOrEmpty(pageAddress) || pageAddress.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || pageAddress.Contains(".."))
            {
                return null;
            }
            lock (sperre)
            {
                var pfad = KontrolleOrdner(pageAddress);
                if (!File.Exists(Path.Combine(pfad, "meta.json")))
                {
                    return null;
                }
                meta = JsonNode.Parse(File.ReadAllText(Path.Combine(pfad, "meta.json"))).AsObject();
                if (Zahl(meta, "MitarbeiterID") != b.MitarbeiterID)
                {
                    meta = null;
                    return null;
                }
                return JsonNode.Parse(File.ReadAllText(Path.Combine(pfad, "kontrolle.json")));
            }
        }

        public void SpeichereMeta(JsonObject meta)
        {
            lock (sperre)
            {
                File.WriteAllText(Path.Combine(KontrolleOrdner((string)meta["PageAddress"]), "meta.json"), meta.ToJsonString());
            }
        }

        public void SpeichereDatei(string pageAddress, string name, byte[] inhalt)
        {
            lock (sperre)
            {
                var pfad = Path.Combine(KontrolleOrdner(pageAddress), name);
                Directory.CreateDirectory(Path.GetDirectoryName(pfad));
                File.WriteAllBytes(pfad, inhalt);
            }
        }

        public bool DateiVorhanden(string pageAddress, string name)
        {
            return File.Exists(Path.Combine(KontrolleOrdner(pageAddress), name));
        }

        // ---- backups (KontrolleSicherung)

        private string SicherungOrdner(Benutzer b)
        {
            return Path.Combine(ordner, "backups", b.MitarbeiterID.ToString());
        }

        public List<JsonObject> Sicherungen(Benutzer b)
        {
            lock (sperre)
            {
                var pfad = SicherungOrdner(b);
                if (!Directory.Exists(pfad))
                {
                    return new List<JsonObject>();
                }
                return Directory.GetFiles(pfad, "*.json").Select(f => JsonNode.Parse(File.ReadAllText(f)).AsObject()).OrderBy(s => Zahl(s, "ID")).ToList();
            }
        }

        public void SpeichereSicherung(JsonObject sicherung, Benutzer b)
        {
            lock (sperre)
            {
                var pfad = SicherungOrdner(b);
                Directory.CreateDirectory(pfad);
                var id = (string)sicherung["KontrolleSicherungID"];
                var datei = Path.Combine(pfad, id + ".json");
                int nummer;
                if (File.Exists(datei))
                {
                    nummer = Zahl(JsonNode.Parse(File.ReadAllText(datei)), "ID") ?? 0;
                }
                else
                {
                    var zaehler = Path.Combine(ordner, "backups", "next-id.txt");
                    nummer = File.Exists(zaehler) ? int.Parse(File.ReadAllText(zaehler)) : 1;
                    File.WriteAllText(zaehler, (nummer + 1).ToString());
                }
                sicherung["ID"] = nummer;
                File.WriteAllText(datei, sicherung.ToJsonString());
            }
        }

        public bool LoescheSicherung(string kontrolleSicherungID, Benutzer b)
        {
            lock (sperre)
            {
                var datei = Path.Combine(SicherungOrdner(b), kontrolleSicherungID + ".json");
                if (!File.Exists(datei))
                {
                    return false;
                }
                File.Delete(datei);
                return true;
            }
        }
    }
}
