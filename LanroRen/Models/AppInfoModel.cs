/*
 * Stores application metadata as key/value rows in SQLite, with the nested static classes naming
 * the known keys and fixed row IDs.
 */
using QSShared.Interfaces;
using SQLite;

namespace LanroRen.Models
{
    public class AppInfoModel : IModel
    {
        /// <summary>
        /// With AutoIncrement, an ID of 0 lets SQLite assign the next rowid on insert.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }

        public string AppInfoKey { get; set; }
        public string AppInfoValue { get; set; }

        public AppInfoModel() { }

        public AppInfoModel(string appInfoKey, string appInfoValue)
        {
            // Set to 0 so that an insert receives a generated ID.
            ID = 0;
            AppInfoKey = appInfoKey;
            AppInfoValue = appInfoValue;

        }

        public static class AppInfoKeys
        {
            public static string DataBaseVersion = "AppDataBaseVersion";
            public static string AppVersion = "AppVersion";
            public static string LastUpdate = "LastUpdate";
            public static string LatestConfigUpdateNoteDate = "LatestConfigUpdateNoteDate";
        }
        /// <summary>
        /// Row IDs exist for only three of the four keys; LatestConfigUpdateNoteDate has none here.
        /// </summary>
        public static class AppInfoIDs
        {
            public static int DataBaseVersion = 1;
            public static int AppVersion = 2;
            public static int LastUpdate = 3;
        }


    }
}
