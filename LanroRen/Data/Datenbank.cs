using LanroRen.Data.Interfaces;
using LanroRen.Helpers;
using LanroRen.Models;
using QSShared.Interfaces;
using LanroRen.Utilites.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using SQLite;
using QSShared;
using SQLiteNetExtensions.Extensions;

namespace LanroRen.Data
{
    /// <summary>
    /// Holds the single SQLite connection shared by every Datenbank&lt;T&gt; instance.
    /// </summary>
    internal static class Datenbank
    {
        internal static SQLiteConnection _verbindung;

        /// <summary>
        /// Eine gemeinsame Verbindung zur Datenbank. Legt die Datei an, falls sie noch nicht vorhanden ist.
        /// </summary>
        internal static SQLiteConnection verbindung
        {
            get
            {
                // The connection is opened on first access and reused from then on.
                if (_verbindung == null)
                {
                    // In a UWP background task, the file path comes from UwpCredentialHelper
                    // instead of DependencyService.
                    if (UwpCredentialHelper.IsUwpBackgroundTaskRequest)
                    {
                        string path = UwpCredentialHelper.DbPath;

                        // A missing file is first filled from the embedded template database, so a
                        // new install starts with the template's tables and rows.
                        if (!UwpCredentialHelper.DbFileExists)
                        {
                            CreateInitialLanroRenDB(path);
                        }

                        // FullMutex serialises use of this one connection across threads. The
                        // final true makes sqlite-net store DateTime values as ticks.
                        _verbindung = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
                    }
                    else
                    {
                        var dependency = DependencyService.Get<IDateiHelfer>();

                        string dateiPfad = dependency.ErhalteLokalenDateiPfad("LanroRen.db3");

                        if (!dependency.DateiExistiert("LanroRen.db3"))
                        {
                            CreateInitialLanroRenDB(dateiPfad);
                        }

                        _verbindung = new SQLiteConnection(dateiPfad, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
                    }

                    // This must run after _verbindung is assigned, because each CreateTable call
                    // reads Datenbank.verbindung again. If it ran before the assignment, it would
                    // re-enter this getter endlessly.
                    LegeTabellenAn();
                    
                }
                return _verbindung;
            }
        }

        private static void CreateInitialLanroRenDB(string dbPath)
        {
            // Datenbank<> serves only to find the assembly that embeds the template
            // "LanroRen.databank.db3".
            var assembly = typeof(Datenbank<>).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream("LanroRen.databank.db3");

            using (var rStream = stream)
            using (var wrStream = DependencyService.Get<IDateiHelfer>().StreamErstellen(dbPath))
            {
                // Both streams are disposed even if the copy throws.
                rStream.CopyTo(wrStream);
            }
        }

        /// <summary>
        /// Legt die Tabellen in der lokalen Datenbank an.
        /// </summary>
        public static void LegeTabellenAn()
        {
            new Datenbank<KontrolleAnsprechpartnerModel>().CreateTable();
            new Datenbank<AuftraggeberModel>().CreateTable();
            new Datenbank<BaustellenArtModel>().CreateTable();
            new Datenbank<FirmaModel>().CreateTable();
            new Datenbank<FirmaBaustellenArtModel>().CreateTable();
            new Datenbank<AnsprechpartnerModel>().CreateTable();
            new Datenbank<KontrollArtModel>().CreateTable();
            new Datenbank<MitarbeiterModel>().CreateTable();
            new Datenbank<OrtModel>().CreateTable();
            new Datenbank<VerrechnungsPositionModel>().CreateTable();
            new Datenbank<KontrolleModel>().CreateTable();
            new Datenbank<KontrolleRubrikModel>().CreateTable();
            new Datenbank<KontrolleKriteriumModel>().CreateTable();
            new Datenbank<KontrolleKriteriumNoteFileModel>().CreateTable();

            new Datenbank<KriterienKatalogModel>().CreateTable();
            new Datenbank<BewertungsRubrikModel>().CreateTable();
            new Datenbank<BewertungsKriteriumModel>().CreateTable();
            new Datenbank<BewertungsGruppeModel>().CreateTable();
            new Datenbank<EskalationsStufeModel>().CreateTable();

            new Datenbank<ClientFieldLabelModel>().CreateTable();
            new Datenbank<FieldLabelModel>().CreateTable();

            new Datenbank<TranslationModel>().CreateTable();
            new Datenbank<LanguageModel>().CreateTable();
            new Datenbank<LabelModel>().CreateTable();
            new Datenbank<LabelUebersetzungModel>().CreateTable();
            new Datenbank<AppInfoModel>().CreateTable();

            new Datenbank<ModulesModel>().CreateTable();
            new Datenbank<AuftraggeberModulesModel>().CreateTable();

            new Datenbank<LocalBackupModel>().CreateTable();
            new Datenbank<Location>().CreateTable();
        }

        /// <summary>
        /// Copies the database file to LanroRen_Backup.db3 and returns that path. Returns null when
        /// the connection has no file path.
        /// </summary>
        internal static string BackupAnlegen()
        {
            var dependency = DependencyService.Get<IDateiHelfer>();

            string backupDateiPfad = dependency.ErhalteLokalenDateiPfad("LanroRen_Backup.db3");

            // Reading verbindung here opens the database, or creates it, if it is not open yet.
            if (verbindung != null && !String.IsNullOrEmpty(verbindung.DatabasePath))
            {
                string dbPfad = verbindung.DatabasePath;

                using (var quelle = dependency.StreamErstellen(dbPfad))
                using (var wStream = dependency.StreamErstellen(backupDateiPfad))
                {
                    quelle.CopyTo(wStream);
                }

                return backupDateiPfad;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Stellt Methoden zur Interaktion mit der lokalen Datenbank bereit.
    /// </summary>
    public class Datenbank<T> : IDatenbank<T>
        where T : class, IModel, new()
    {
        /// <summary>
        /// Every instance works on the same shared connection, so creating one holds no resources
        /// of its own.
        /// </summary>
        public Datenbank() { }

        public Datenbank(bool ownConnection) { }

        /// <summary>
        /// Runs the action in one SQLite transaction. sqlite-net rolls back and rethrows if the
        /// action throws.
        /// </summary>
        public static void Transaction(Action action)
        {
            verbindung.RunInTransaction(() => { action.Invoke(); });
        }
        

        internal void CreateTable()
        {
            verbindung.CreateTable<T>();
        }
        internal static SQLiteConnection _verbindung => Datenbank.verbindung;
        internal static SQLiteConnection verbindung => Datenbank.verbindung;

        /// <summary>
        /// Hängt eine Entität an die Datenbank hinzu.
        /// </summary>
        /// <param name="mitKind">Gibt an, ob ebenfalls alle Kind-Objekte geschrieben werden sollen.</param>
        public int Hinzufuegen(T neu, bool mitKind = false)
        {
            // Without children, this returns the row count from Insert. With children, it always
            // returns -1.
            if( mitKind )
                _verbindung.InsertWithChildren(neu, mitKind);
            else
                return _verbindung.Insert(neu);

            return -1;
        }

        /// <summary>
        /// Hängt eine Entität an die Datenbank hinzu.
        /// </summary>
        /// <param name="mitKind">Gibt an, ob ebenfalls alle Kind-Objekte geschrieben werden sollen.</param>
        public void Hinzufuegen(IEnumerable<T> neu, bool mitKind = false)
        {
            if( mitKind )
                _verbindung.InsertAllWithChildren( neu, mitKind );
            else
                _verbindung.InsertAll( neu );
        }

        /// <summary>
        /// Scheinbar Downgrade: Löscht eine Entität mit aus der Datenbank.
        /// </summary>
        /// <param name="iD">ID der zu löschenden Entität.</param>
        public void Loeschen(int iD)
        {
            _verbindung.Delete<T>(iD);
        }

        /// <summary>
        /// Löscht eine Entität mit den übergebenen IDs aus der Datenbank.
        /// </summary>
        /// <param name="iDs"></param>
        public void Loeschen(IEnumerable<object> iDs)
        {
            _verbindung.DeleteAllIds<T>( iDs );
        }

        /// <summary>
        /// Löscht alle Entitäten der aktuellen Klasse aus der Datenbank.
        /// </summary>
        public void AlleLoeschen()
        {
            _verbindung.DeleteAll<T>();
        }

        /// <summary>
        /// Löscht die Tabelle der aktuellen Klasse.
        /// </summary>
        public void TabelleLoeschen()
        {
            _verbindung.DropTable<T>();
        }

        /// <summary>
        /// Fügt die übergebene Entität hinzu. Falls eine Entität mit der gleichen ID gefunden wird, wird diese ersetzt.
        /// </summary>
        public void HinzufügenOderErsetzen(T neu, Expression<Func<T, bool>> pSuche)
        {
            // Taking over the found row's ID makes InsertOrReplace overwrite that row instead of
            // adding a second one. With no match, neu keeps its own ID.
            T vorhanden = _verbindung.Find(pSuche);

            if( vorhanden != null)
                neu.ID = vorhanden.ID;

            _verbindung.InsertOrReplace( neu );
        }

        /// <summary>
        /// Fügt die übergebene Entität hinzu. Falls eine Entität mit der gleichen ID gefunden wird, wird diese ersetzt.
        /// </summary>
        /// <param name="mitKind">Gibt an, ob die gesamte Struktur der obersten Entität mit Kind-Objekten übernommen werden soll.</param>
        public void HinzufügenOderErsetzen(T neu, bool mitKind = false)
        {
            if( mitKind )
                _verbindung.InsertOrReplaceWithChildren(neu, mitKind);
            else
                _verbindung.InsertOrReplace(neu);
        }

        /// <summary>
        /// Fügt die übergebene Liste von Entitäten hinzu, sind diese bereits in der Datenbank vorhanden, werden sie ersetzt.
        /// </summary>
        /// <param name="mitKind">Gibt an, ob die gesamte Struktur der obersten Entität mit Kind-Objekten übernommen werden soll.</param>
        public void HinzufügenOderErsetzen(IEnumerable<T> neue, bool mitKind = false)
        {
            if( mitKind )
                _verbindung.InsertOrReplaceAllWithChildren(neue, mitKind);
            else
                _verbindung.InsertOrReplaceAll(neue, true);
        }

        public void AktualisierenMitKindern( object vorhanden)
        {
            _verbindung.UpdateWithChildren(vorhanden);
        }

        /// <summary>
        /// Lädt eine Entität aus der Datenbank anhand der übergebenen ID.
        /// </summary>
        public T Laden(int iD)
        {
            // Loads children by default.
            return Laden(iD, true);
        }
        public T Laden(int iD, bool mitKind)
        {
            IEnumerable<T> inhalt = null;

            // With children, every row of the table is loaded with its children and then filtered
            // in memory. Without children, the ID test becomes a SQL WHERE clause.
            if (mitKind)
                inhalt = _verbindung.GetAllWithChildren<T>(null, mitKind).Where(t => t.ID == iD);
            else
                inhalt = _verbindung.Table<T>().Where(t => t.ID == iD);

            return inhalt.FirstOrDefault();
        }

        /// <summary>
        /// Lädt aus der Datenbank alle Entitäten, welche die übergebene Suchmethode erfüllen.
        /// </summary>
        /// <param name="mitKind">Gibt an, ob die gesamte Struktur der obersten Entität mit Kind-Objekten geladen werden soll.</param>
        public IEnumerable<T> Laden(Func<T, bool> predicate, bool mitKind = false)
        {
            // The predicate is a Func, not an Expression, so both branches read every row and
            // filter in memory. Without children, the result is lazy and the query runs only when
            // it is enumerated.
            if (mitKind)
                return _verbindung.GetAllWithChildren<T>(null, mitKind).Where(predicate);
            else
                return _verbindung.Table<T>().Where(predicate);
        }

        /// <summary>
        /// Lädt aus der Datenbank alle Entitäten, welche die übergebene Suchmethode erfüllen und gibt maximal ein Element zurück.
        /// </summary>
        public T SingleOderDefault(Func<T, bool> predicate, bool mitKind = false)
        {
            // SingleOrDefault throws InvalidOperationException when more than one row matches.
            if (mitKind)
                return _verbindung.GetAllWithChildren<T>(null, mitKind).SingleOrDefault(predicate);
            else
                return _verbindung.Table<T>().SingleOrDefault(predicate);
        }

        /// <summary>
        /// Prüft ob die Tabelle der ausgewählten Datenbank Einträge enthält
        /// </summary>
        /// <param name="predicate">Bestimmt ob die Suche ein Resulat hat</param>
        /// <param name="mitKind">Gibt an ob Kind-Objekte geprüft werden sollen</param>
        /// <returns>Gibt true wenn die Suche erfüllt wird sonst false</returns>
        public bool Irgendein(Func<T, bool> predicate,bool mitKind = false)
        {
            if (mitKind)
                return _verbindung.GetAllWithChildren<T>(null, mitKind).Any(predicate);
            else
                return _verbindung.Table<T>().Any(predicate);
        }

        /// <summary>
        /// Prüft ob die Tabelle der ausgewählten Datenbank Einträge enthält.
        /// </summary>
        /// <param name="mitKind">Gibt an ob Kind-Objekte geprüft werden sollen</param>
        /// <returns>Gibt true wenn Einträge gefunden wurden sonst false</returns>
        public bool Irgendein(bool mitKind = false)
        {
            if (mitKind)
                return _verbindung.GetAllWithChildren<T>(null, mitKind).Any();
            else
                return _verbindung.Table<T>().Any();
        }

        /// <summary>
        /// Lädt alle Entitäten der aktuellen Tabelle aus der Datenbank.
        /// </summary>
        /// <param name="mitKind">Gibt an, ob die gesamte Struktur der obersten Entität mit Kind-Objekten geladen werden soll.</param>
        public IEnumerable<T> Laden( bool mitKind = false)
        {
            // Without children, ToList reads all rows now instead of on enumeration.
            if (mitKind)
                return _verbindung.GetAllWithChildren<T>( null, mitKind );
            else
                return _verbindung.Table<T>().Select(k => k).ToList();
        }

        /// <summary>
        /// Aktualisiert die in der Datenbank gespeicherte Entität mit ggf. veränderten Inhalten.
        /// </summary>
        /// <param name="update">Die veraltete Entität, die aktualisiert werden soll.</param>
        /// <param name="mitKind">Gibt an, ob die gesamte Struktur der übergebenen Entität mit Kind-Objekten aktualisiert werden soll.</param>
        public void Update(T update, bool mitKind = false)
        {
            if (mitKind)
                _verbindung.UpdateWithChildren(update);
            else
                _verbindung.Update(update);
        }

        /// <summary>
        /// Aktualisiert die gespeicherte Entität im Hintergrund.
        /// </summary>
        public Task UpdateAsync(T update, bool mitKind = false)
        {
            // Runs on a thread-pool thread, sharing the FullMutex connection with all other
            // callers.
            return Task.Run(() => Update(update, mitKind));
        }

        /// <summary>
        /// Kann für selektierende Datenbankabfragen mit SQL benutzt werden.
        /// </summary>
        public List<T0> Query<T0>(string query) where T0 : class, new()
        {
            // The SQL runs exactly as given. Values should go through the params overload as ?
            // placeholders.
            return _verbindung.Query<T0>(query);
        }

        /// <summary>
        /// Kann für Datenbankabfragen mit SQL benutzt werden.
        /// </summary>
        public List<object> Query(string query)
        {
            return _verbindung.Query<object>(query);
        }

        /// <summary>
        /// Gibt das Ergebnis einer selektierenden Abfrage als Liste von Objekten des angegebenen Typs zurück.
        /// </summary>
        public List<U> Query<U>(string query, params object[] parameter) where U : class, new()
        {
            return _verbindung.Query<U>(query, parameter);
        }

        /// <summary>
        /// Gibt das Ergebnis einer Abfrage als Liste von anonymen Objekten (nicht typisiert) zurück.
        /// </summary>
        public List<object> Query(string query, params object[] parameter)
        {
            return _verbindung.Query<object>(query, parameter);
        }

        /// <summary>
        /// Query mittels Prime Key
        /// </summary>
        /// <param name="pk"></param>
        /// <returns></returns>
        public T QuerySingle(int pk)
        {
            // The table name is taken from the class name, so this needs the table to be named
            // after the class and to have an ID column. pk is bound as a parameter.
            return _verbindung.FindWithQuery<T>(String.Format("SELECT * FROM [{0}] WHERE [ID] = ?", typeof(T).Name),pk);
        }
    }
}
