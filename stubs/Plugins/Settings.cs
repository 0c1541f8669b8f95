// Stand-in for Plugin.Settings 2.x: app settings kept in a JSON file in the device's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T), string fileName = null);
        bool AddOrUpdateValue<T>(string key, T value, string fileName = null);
        void Remove(string key, string fileName = null);
        void Clear(string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> implementation = new Lazy<ISettings>(() => new SettingsImplementation());

        public static ISettings Current => implementation.Value;
    }

    /// <summary>Each settings file is "{fileName}.json" (default "Settings.json") in Environment.SpecialFolder.Personal; values are stored as JSON.</summary>
    public class SettingsImplementation : ISettings
    {
        private readonly object sperre = new object();

        private static string Pfad(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), (fileName ?? "Settings") + ".json");
        }

        private static Dictionary<string, string> Lesen(string fileName)
        {
            var pfad = Pfad(fileName);
            if (!File.Exists(pfad))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(pfad)) ?? new Dictionary<string, string>();
        }

        private static void Schreiben(string fileName, Dictionary<string, string> werte)
        {
            File.WriteAllText(Pfad(fileName), JsonSerializer.Serialize(werte, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Any type that System.Text.Json can round-trip is stored here, whereas the plugin
        /// supports only a fixed set of simple types, throws ArgumentException for others, and
        /// keeps values in the platform's preferences store rather than a JSON file.
        /// </summary>
        public T GetValueOrDefault<T>(string key, T defaultValue = default(T), string fileName = null)
        {
            lock (sperre)
            {
                return Lesen(fileName).TryGetValue(key, out var json) ? JsonSerializer.Deserialize<T>(json) : defaultValue;
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value, string fileName = null)
        {
            lock (sperre)
            {
                var werte = Lesen(fileName);
                var json = JsonSerializer.Serialize(value);
                if (werte.TryGetValue(key, out var alt) && alt == json)
                    return false;
                werte[key] = json;
                Schreiben(fileName, werte);
                return true;
            }
        }

        public void Remove(string key, string fileName = null)
        {
            lock (sperre)
            {
                var werte = Lesen(fileName);
                if (werte.Remove(key))
                    Schreiben(fileName, werte);
            }
        }

        public void Clear(string fileName = null)
        {
            lock (sperre)
            {
                Schreiben(fileName, new Dictionary<string, string>());
            }
        }

        public bool Contains(string key, string fileName = null)
        {
            lock (sperre)
            {
                return Lesen(fileName).ContainsKey(key);
            }
        }
    }
}
