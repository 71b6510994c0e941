namespace talnenia.Common.Settings
{
    public static class ToolData
    {
        /// <summary>
        /// The toaster display history, as JSON.
        /// </summary>
        public static string EBTHistory
        {
            get { return SettingsStore.Get("ToolData." + nameof(EBTHistory), ""); }
            set { SettingsStore.Set("ToolData." + nameof(EBTHistory), value); }
        }

        /// <summary>
        /// The events reported so far with the time each was last shown, as JSON.
        /// </summary>
        public static string ProcessedEvents
        {
            get { return SettingsStore.Get("ToolData." + nameof(ProcessedEvents), ""); }
            set { SettingsStore.Set("ToolData." + nameof(ProcessedEvents), value); }
        }
    }
}
