/*
 * Exposes per-user settings as static typed properties, each stored in SettingsStore under
 * "UserData." followed by the property's name, so renaming a property changes its key and orphans
 * the stored value. When nothing is stored, getters return fixed defaults: DateTime.MinValue for
 * the run times, 0 for the counts, an empty string for the scan status and true for the two
 * checkboxes.
 */
using System;

namespace talnenia.Common.Settings
{
    public static class UserData
    {
        /// <summary>
        /// Base names of the per-tool hide properties; HideTool appends the tool id.
        /// </summary>
        public const string HideToolExpiryDate = "HideToolExpiryDate";
        public const string CreditHideToolExpiryDate = "CreditHideToolExpiryDate";

        /// <summary>
        /// Public, unlike GetProperty, so other code can write any name under the same prefix;
        /// ReportingTests finds keys that begin with UserData.HideToolExpiryDate and end in a tool
        /// id.
        /// </summary>
        public static void SetProperty<T>(T value, string propertyName)
        {
            SettingsStore.Set("UserData." + propertyName, value);
        }

        private static T GetProperty<T>(string propertyName, T defaultValue)
        {
            return SettingsStore.Get("UserData." + propertyName, defaultValue);
        }

        /// <summary>
        /// MinValue stands for "never run", so any elapsed time measured from it comes out very
        /// large.
        /// </summary>
        public static DateTime LastAnalyzeRunTime
        {
            get { return GetProperty(nameof(LastAnalyzeRunTime), DateTime.MinValue); }
            set { SetProperty(value, nameof(LastAnalyzeRunTime)); }
        }

        public static DateTime LastSMFreeAnalyzeRunTime
        {
            get { return GetProperty(nameof(LastSMFreeAnalyzeRunTime), DateTime.MinValue); }
            set { SetProperty(value, nameof(LastSMFreeAnalyzeRunTime)); }
        }

        public static DateTime LastNetBoosterOptimization
        {
            get { return GetProperty(nameof(LastNetBoosterOptimization), DateTime.MinValue); }
            set { SetProperty(value, nameof(LastNetBoosterOptimization)); }
        }

        public static int TotalItemsScanned
        {
            get { return GetProperty(nameof(TotalItemsScanned), 0); }
            set { SetProperty(value, nameof(TotalItemsScanned)); }
        }

        public static int TotalProblems
        {
            get { return GetProperty(nameof(TotalProblems), 0); }
            set { SetProperty(value, nameof(TotalProblems)); }
        }

        public static string SystemScanStatus
        {
            get { return GetProperty(nameof(SystemScanStatus), ""); }
            set { SetProperty(value, nameof(SystemScanStatus)); }
        }

        /// <summary>
        /// Seven "hh:mm" times, Sunday first; an empty entry means that day runs on idle.
        /// </summary>
        public static string[] SmartActiveCareDailySchedules
        {
            // The default is a new array on every read, so editing it stores nothing; to save a
            // change, assign the whole array to the property.
            get { return GetProperty(nameof(SmartActiveCareDailySchedules), new string[7] { "", "", "", "", "", "", "" }); }
            set { SetProperty(value, nameof(SmartActiveCareDailySchedules)); }
        }

        public static bool DontRunOnBatteryCheckBox
        {
            get { return GetProperty(nameof(DontRunOnBatteryCheckBox), true); }
            set { SetProperty(value, nameof(DontRunOnBatteryCheckBox)); }
        }

        public static bool WakeACCheckbox
        {
            get { return GetProperty(nameof(WakeACCheckbox), true); }
            set { SetProperty(value, nameof(WakeACCheckbox)); }
        }
    }
}
