/*
 * Works out the user's default web browser from the registry, opens that browser's SafeWeb
 * extension install page, and checks whether the extension's files are already on disk.
 * InstallExtension and IsSafeWebExtInstalled both start from getDefaultBrowser, which maps the
 * http UserChoice ProgId to a BrowserApplication value; only Chrome, Edge and Firefox lead to a
 * page or a file check. Install URLs come from EntitlementController, and each page is launched
 * through CommonUtil.StartBrowserProcess. CheckSafeWebEvent only logs the combined state of the
 * installed check and the upsell entitlement.
 */
using talnenia.Common;
using talnenia.Common.Settings;
using talnenia.Controller;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;

namespace SMCommon
{
    public class SafeWebInstallUtils
    {
        private SWBrowserDetailsList swBrowserDetailsList;

        // Registry roots
        private string chromeRoot = "SOFTWARE\\Google\\Chrome";
        private string edgeRoot = "SOFTWARE\\Classes\\ChromeHTML\\shell\\open\\command";
        private string firefoxRoot = "SOFTWARE\\Mozilla";

        public SafeWebInstallUtils() { }

        // Logic to determine which browser to install the extension
        // Launch the install URL (new tab)
        public bool InstallExtension()
        {
            // Stays false when the browser is Unknown or is a recognised browser with no install
            // page (Internet Explorer, Opera, Safari), since those end in the default branch.
            bool isInstall = false;
            BrowserApplication defaultBrowserApp = getDefaultBrowser();
            if (defaultBrowserApp == BrowserApplication.Unknown)
            {
                Logging.Log("SafeWeb Install: browser could not be identified!", Category.Info, Priority.Medium);
                return isInstall;
            }

            // Set before the page opens, so true means a supported browser was found, not that the
            // page opened; the open methods return nothing and exit early on an empty URL.
            isInstall = true;
            switch (defaultBrowserApp)
            {
                case BrowserApplication.Firefox:
                    openFFPage();
                    break;
                case BrowserApplication.Chrome:
                    openChromePage();
                    break;
                // Where the default case sits makes no difference to matching, so Edge still
                // reaches its own case.
                default:
                    Logging.Log("SafeWeb Install: no browser found", Category.Info, Priority.Medium);
                    isInstall = false;
                    break;
                case BrowserApplication.Edge:
                    openEdgePage();
                    break;
            }

            return isInstall;
        }

        // open FF pages
        private void openFFPage()
        {
            string url = EntitlementController.FirefoxSafeWebInstallUrl;
            if (String.IsNullOrEmpty(url))
            {
                Logging.Log("Firefox install URL for SafeWeb is null or empty", Category.Info, Priority.Medium);
                return;
            }

            // Launch failures are caught and logged here only for Firefox; an exception from the
            // Edge or Chrome launch reaches the caller of InstallExtension.
            try
            {
                CommonUtil.StartBrowserProcess(url, WebBrowsers.Unknown);
            }
            catch (Exception ex)
            {
                Logging.Log(ex, Category.Exception, Priority.Medium);
            }
        }

        private void openEdgePage()
        {
            string url = EntitlementController.EdgeSafeWebInstallUrl;
            if (String.IsNullOrEmpty(url))
            {
                Logging.Log("Edge install URL for SafeWeb is null or empty", Category.Info, Priority.Medium);
                return;
            }

            CommonUtil.StartBrowserProcess(url, WebBrowsers.Unknown);
        }

        // open chrome pages
        private void openChromePage()
        {
            string url = EntitlementController.ChromeSafeWebInstallUrl;
            if (String.IsNullOrEmpty(url))
            {
                Logging.Log("Chrome install URL for SafeWeb is null or empty", Category.Info, Priority.Medium);
                return;
            }


            CommonUtil.StartBrowserProcess(url, WebBrowsers.Unknown);
        }

        // determines if extention is installed
        public bool IsSafeWebExtInstalled()
        {
            bool hasExtension = false;
            // Any browser other than these three leaves the result false, even if an extension is
            // present.
            BrowserApplication browserApp = getDefaultBrowser();

            if (browserApp == BrowserApplication.Chrome)
            {
                hasExtension = chromeHasSafeWebExtension();
            }
            else if (browserApp == BrowserApplication.Edge)
            {
                hasExtension = edgeHasSafeWebExtension();
            }
            else if (browserApp == BrowserApplication.Firefox)
            {
                hasExtension = FFHasSafeWebExtension();
            }

            return hasExtension;


        } // eof IsSafeWebExtInstalled

        // can slow things down
        public bool FFHasSafeWebExtension()
        {
            // Searches every folder under the roaming Firefox profiles for a file named
            // extensions.json and returns true on the first count above zero. Directory.GetFiles
            // throws when the Profiles folder does not exist, so a user without Firefox data gets
            // an exception rather than false.
            return (Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"AppData\Roaming\Mozilla\Firefox\Profiles"), "extensions.json", SearchOption.AllDirectories).Count() != 0);
        }

        public bool edgeHasSafeWebExtension()
        {
            // This is the user profile root, not the local app data folder; the AppData\Local part
            // is added in the path below.
            var localappData = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // True only if a folder named by the fixed extension identifier exists under the
            // Default profile's Extensions folder; other browser profiles are not checked.
            return Directory.Exists(Path.Combine(Path.Combine(localappData, "AppData", "Local", "Packages", @"Microsoft.MicrosoftEdge_8wekyb3d8bbwe", "User Data", "Default", "Extensions"),
                             @"kpleldidgeogpbipncidfdcibaadlmbd"));

        }
        public bool chromeHasSafeWebExtension()
        {
            var localappData = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Same check as for Edge, against the Chrome Default profile's Extensions folder and a
            // different identifier.
            return Directory.Exists(Path.Combine(Path.Combine(localappData, "AppData", "Local", "Google", "Chrome", "User Data", "Default", "Extensions"),
                             @"lnabdbdbpadkdlcdjocfelinaknphpia"));
        }
       

        // logs current state of SafeWeb installation
        public void CheckSafeWebEvent()
        {
            // don't offer safeweb if its already installed
            if (IsSafeWebExtInstalled())
            {
                Logging.Log("Extension already installed", Category.Info, Priority.Medium);
            }
            else
            {
                // offer to install extension, if feature is on
                if (EntitlementController.PrivateSearchUpsellEnabled)
                {
                    // The return keeps the "Module is disabled" message from also being logged.
                    Logging.Log("Module is enabled and extension is not installed!", Category.Info, Priority.Medium);
                    return;
                }

                Logging.Log("Module is disabled", Category.Info, Priority.Medium);
            }
        }

        // determines the path of the default browser executable
        private string QueryBrowserVersion()
        {
            string browserVersion = string.Empty;
            try
            {
                // Reads the default value of the http open command, which usually holds a quoted
                // executable path followed by arguments.
                using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command", false))
                {
                    if (regKey != null)
                    {
                        // Trim the value in registry to get browser path
                        browserVersion = regKey.GetValue(null).ToString().ToLower().Replace("\"", "");
                        // Example: "c:\program files\b\b.exe" --url "%1" becomes c:\program
                        // files\b\b.exe --url %1 once lowercased with quotes removed, and the cut
                        // after the last .exe leaves c:\program files\b\b.exe.
                        if (!browserVersion.EndsWith(".exe"))
                            browserVersion = browserVersion.Substring(0, browserVersion.LastIndexOf(".exe") + 4);
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing default value makes ToString throw; it is caught here and the method
                // returns an empty string.
                Console.WriteLine("QueryDefaultBrowser exception: " + ex.Message);
            }

            return browserVersion;
        }

        // determines which browser is 
        private BrowserApplication getDefaultBrowser()
        {
            BrowserApplication browserApp = BrowserApplication.Unknown;
            string browser;
            // A missing UserChoice key gives a null key, and the null-conditional read below turns
            // that into Unknown without throwing.
            using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                object progIdValue = userChoiceKey?.GetValue("Progid");
                if (progIdValue == null)
                {
                    return browserApp;
                }

                browser = progIdValue.ToString();
                // Tests run in this order and the first substring match wins, all
                // case-insensitive; for example ProgId ChromeHTML matches "chrome" and MSEdgeHTM
                // matches "msedge".
                if (browser.ToLower().Contains("ie.http"))
                {
                    browserApp = BrowserApplication.InternetExplorer;
                }
                else if (browser.ToLower().Contains("firefox"))
                {
                    browserApp = BrowserApplication.Firefox;
                }
                else if (browser.ToLower().Contains("chrome"))
                {
                    browserApp = BrowserApplication.Chrome;
                }
                else if (browser.ToLower().Contains("opera"))
                {
                    browserApp = BrowserApplication.Opera;
                }
                else if (browser.ToLower().Contains("safari"))
                {
                    browserApp = BrowserApplication.Safari;
                }
                else if (browser.ToLower().Contains("msedge") || browser.ToLower().Contains("microsoftedge"))
                {
                    browserApp = BrowserApplication.Edge;
                }
                else
                {
                    // An unrecognised ProgId is logged so the value can be seen later.
                    Logging.Log($"default browser:{browser}", Category.Info, Priority.Medium);
                    browserApp = BrowserApplication.Unknown;
                }
            }

            return browserApp;
        }

        // check extension reg key
        private bool ChromeKeyExist(RegistryHive registryHive, string subKeyPath)
        {
            bool value;
            // Opens the 64-bit registry view, so the lookup is the same whether the process is
            // 32-bit or 64-bit; true only when the subkey can be opened.
            using (RegistryKey regKey = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64))
            using (RegistryKey registryKey = regKey.OpenSubKey(subKeyPath))
                value = registryKey != null;
            return value;

        }
       
    }
}
