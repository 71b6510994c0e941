/*
 * Holds the protection and clearing flags for each installed web browser and keeps a JSON snapshot
 * of them. Init rebuilds the list from the installed-browser query in a fixed order and hooks each
 * entry's PropertyChanged to SaveState. It then copies flags from the last snapshot onto entries
 * whose browser is still present. Each later flag change re-serializes the whole list into
 * savedState, which lives only in this instance's memory, so the snapshot carries over between
 * repeated Init calls on the same object.
 */
namespace SMCommon
{
    using Newtonsoft.Json;
    using talnenia.Common;
    using talnenia.SDK.Interop;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Keyed by its browser, which is set once through the constructor; the two flags go through
    /// SetProperty so that the owning list can hear changes and re-save.
    /// </summary>
    public class SWBrowserDetails : BindableBase
    {
        public SWBrowserDetails(WebBrowsers browser)
        {
            Browser = browser;
        }

        WebBrowsers browser;
        public WebBrowsers Browser
        {
            get => browser;
            private set => browser = value;
        }

        bool isProtectionEnabled = false;
        public bool IsProtectionEnabled
        {
            get => isProtectionEnabled;
            set => SetProperty(ref isProtectionEnabled, value, A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0xAF0));
        }

        bool isClearingScheduled = false;
        public bool IsClearingScheduled
        {
            get => isClearingScheduled;
            set => SetProperty(ref isClearingScheduled, value, A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0xB17));
        }
    }

    /// <summary>
    /// Add and Remove are hidden with empty bodies, so entries come in only through Init; calls
    /// made through a List&lt;SWBrowserDetails&gt; reference still reach the base methods.
    /// </summary>
    public class SWBrowserDetailsList : List<SWBrowserDetails>
    {
        /// <summary>
        /// JSON of the whole list from the latest SaveState; it stays empty until the first flag
        /// change.
        /// </summary>
        string savedState = string.Empty;
        public SWBrowserDetailsList()
        {
        }

        public void Init()
        {
            List<WebBrowsers> installedBrowsers = CommonUtil.GetInstalledBrowsers();

            // Clearing first makes a repeated Init rebuild the list instead of appending to it;
            // the order of the checks below (Chrome, FireFox, IExplore, MicrosoftEdge, Opera) sets
            // the list order.
            Clear();
            if (installedBrowsers.Contains(WebBrowsers.Chrome))
            {
                SWBrowserDetails entry = new SWBrowserDetails(WebBrowsers.Chrome);
                entry.PropertyChanged += OnPropertyChanged;
                // base.Add is needed here because this class's own Add does nothing.
                base.Add(entry);
            }
            if (installedBrowsers.Contains(WebBrowsers.FireFox))
            {
                SWBrowserDetails entry = new SWBrowserDetails(WebBrowsers.FireFox);
                entry.PropertyChanged += OnPropertyChanged;
                base.Add(entry);
            }
            if (installedBrowsers.Contains(WebBrowsers.IExplore))
            {
                SWBrowserDetails entry = new SWBrowserDetails(WebBrowsers.IExplore);
                entry.PropertyChanged += OnPropertyChanged;
                base.Add(entry);
            }
            if (installedBrowsers.Contains(WebBrowsers.MicrosoftEdge))
            {
                SWBrowserDetails entry = new SWBrowserDetails(WebBrowsers.MicrosoftEdge);
                entry.PropertyChanged += OnPropertyChanged;
                base.Add(entry);
            }
            if (installedBrowsers.Contains(WebBrowsers.Opera))
            {
                SWBrowserDetails entry = new SWBrowserDetails(WebBrowsers.Opera);
                entry.PropertyChanged += OnPropertyChanged;
                base.Add(entry);
            }

            // Runs after every entry exists so that saved flags can be matched by browser; a saved
            // browser that is no longer installed is skipped.
            RestoreState();
        }

        /// <summary>
        /// Maps a tool id to its browser's entry, for example InetFFItemsToolID to the FireFox
        /// entry; returns null when that browser is absent or the id matches no browser.
        /// </summary>
        public SWBrowserDetails this[talnenia.SDK.Interop.ToolEnum toolID]
        {
            get
            {
                foreach (SWBrowserDetails details in this)
                {
                    if (details.Browser == WebBrowsers.Chrome)
                    {
                        if (toolID == talnenia.SDK.Interop.ToolEnum.InetChromeItemsToolID) return details;
                    }
                    else if (details.Browser == WebBrowsers.FireFox)
                    {
                        if (toolID == talnenia.SDK.Interop.ToolEnum.InetFFItemsToolID) return details;
                    }
                    else if (details.Browser == WebBrowsers.Opera)
                    {
                        if (toolID == talnenia.SDK.Interop.ToolEnum.InetOperaItemsToolID) return details;
                    }
                    else if (details.Browser == WebBrowsers.IExplore)
                    {
                        if (toolID == talnenia.SDK.Interop.ToolEnum.InetIEItemsToolID) return details;
                    }
                    else if (details.Browser == WebBrowsers.MicrosoftEdge)
                    {
                        if (toolID == talnenia.SDK.Interop.ToolEnum.InetEdgeItemsToolID) return details;
                    }
                }

                return null;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveState();
        }

        public new void Add(SWBrowserDetails item)
        {
        }

        public new void Remove(SWBrowserDetails item)
        {
        }

        public bool Contains(WebBrowsers browser)
        {
            try
            {
                // Find yields null when no entry matches, and this turns that into false.
                return Find(details => details.Browser == browser) != null;
            }
            catch { }

            return false;
        }

        public SWBrowserDetails GetDetails(WebBrowsers browser)
        {
            try
            {
                return Find(details => details.Browser == browser);
            }
            catch { }

            return null;
        }

        private void SaveState()
        {
            try
            {
                savedState = JsonConvert.SerializeObject(this);
            }
            catch { }
        }

        private void RestoreState()
        {
            try
            {
                SWBrowserDetailsList savedList = JsonConvert.DeserializeObject<SWBrowserDetailsList>(savedState);
                // With nothing deserialized there is nothing to restore; any exception, such as
                // malformed JSON, is swallowed and the entries keep their current flags.
                if (savedList == null) return;

                foreach (SWBrowserDetails saved in savedList)
                {
                    // now update the list with saved stuff
                    SWBrowserDetails details = GetDetails(saved.Browser);
                    if (details != null)
                    {
                        // If these setters raise PropertyChanged, SaveState overwrites savedState
                        // during the loop, but savedList is already a separate deserialized copy,
                        // so the loop is not affected.
                        details.IsClearingScheduled = saved.IsClearingScheduled;
                        details.IsProtectionEnabled = saved.IsProtectionEnabled;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true as soon as any entry has clearing scheduled; an empty list gives false.
        /// </summary>
        public bool IsClearingScheduled()
        {
            foreach (SWBrowserDetails details in this)
            {
                if (details.IsClearingScheduled) return true;
            }

            return false;
        }
    }
}
