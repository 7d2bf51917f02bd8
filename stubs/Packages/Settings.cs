// Stand-in for Plugin.Settings (Xam.Plugins.Settings): values kept in a JSON file, $HOME/.DrateRix.settings.json.
using System.Collections.Generic;
using System.IO;
using DrateRix.Stubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static readonly object Gate = new object();

        // Read at each use, so a changed HOME gives another store.
        static string FilePath
        {
            get { return Path.Combine(PhoneState.Home, ".DrateRix.settings.json"); }
        }

        static Dictionary<string, JToken> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, JToken>()
                : new Dictionary<string, JToken>();
        }

        public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
        {
            lock (Gate)
            {
                JToken value;
                return Load().TryGetValue(key, out value) && value.Type != JTokenType.Null ? value.ToObject<T>() : defaultValue;
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                // Each write reads and rewrites the whole JSON file, while the plugin keeps its
                // values in Android's SharedPreferences.
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }
    }
}
