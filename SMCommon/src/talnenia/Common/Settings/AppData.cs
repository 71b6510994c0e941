/*
 * Keeps three application settings in the shared settings file, each under the key "AppData." plus
 * the property name; every get and set goes straight to that file through SettingsStore, and a get
 * returns its given default when the key is missing or null.
 */
using System;

namespace talnenia.Common.Settings
{
    public static class AppData
    {
        public static string Language
        {
            // Reads the key "AppData.Language", so this is "en" until a value has been set.
            get { return SettingsStore.Get("AppData." + nameof(Language), "en"); }
            set { SettingsStore.Set("AppData." + nameof(Language), value); }
        }

        /// <summary>
        /// The saved toaster display queue, as JSON.
        /// </summary>
        public static string EBTQueueItems
        {
            get { return SettingsStore.Get("AppData." + nameof(EBTQueueItems), ""); }
            set { SettingsStore.Set("AppData." + nameof(EBTQueueItems), value); }
        }

        /// <summary>
        /// DateTime.MinValue until a toaster start has been stored.
        /// </summary>
        public static DateTime ToasterNextStartDateTimeString
        {
            get { return SettingsStore.Get("AppData." + nameof(ToasterNextStartDateTimeString), DateTime.MinValue); }
            set { SettingsStore.Set("AppData." + nameof(ToasterNextStartDateTimeString), value); }
        }
    }
}
