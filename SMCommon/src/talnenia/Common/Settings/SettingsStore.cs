using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace talnenia.Common.Settings
{
    /// <summary>
    /// The one plain store behind UserData, AppData and ToolData: a JSON file in the app data folder,
    /// keyed "Class.Property". Every read and write goes to the file, so another process sees what
    /// one wrote.
    /// </summary>
    internal static class SettingsStore
    {
        internal static string FilePath = Path.Combine(TalneniaFolderPaths.AppDataFolder, "Settings.json");
        private static object fileLock = new object();

        internal static T Get<T>(string name, T defaultValue)
        {
            lock (fileLock)
            {
                JToken value = Load()[name];
                return value == null || value.Type == JTokenType.Null ? defaultValue : value.ToObject<T>();
            }
        }

        internal static void Set<T>(string name, T value)
        {
            lock (fileLock)
            {
                JObject settings = Load();
                settings[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, settings.ToString(Formatting.Indented));
            }
        }

        private static JObject Load()
        {
            return File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
        }
    }
}
