using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Win32;

namespace talnenia.Common
{
    public static class CommonUtil
    {
        private static string UninstallRootPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Written by the toaster helper each time it shows a toaster.
        /// </summary>
        public static string LastToasterDisplayDateTimeFile = Path.Combine(TalneniaFolderPaths.AppDataFolder, "LastToasterDisplay.txt");

        /// <summary>
        /// The first IPv4 gateway of an adapter that is not down, or null. (Linux reports the
        /// loopback adapter's state as unknown.)
        /// </summary>
        public static IPAddress GetDefaultGateway()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.OperationalStatus != OperationalStatus.Down)
                .SelectMany(adapter => adapter.GetIPProperties().GatewayAddresses)
                .Select(gateway => gateway.Address)
                .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork && !address.Equals(IPAddress.Any));
        }

        /// <summary>
        /// The browsers registered under Clients\StartMenuInternet, for the machine or the user.
        /// </summary>
        public static List<WebBrowsers> GetInstalledBrowsers()
        {
            var browsers = new List<WebBrowsers>();
            foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (RegistryKey clients = root.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
                {
                    foreach (string name in clients?.GetSubKeyNames() ?? new string[0])
                    {
                        WebBrowsers browser = BrowserFromName(name);
                        if (browser != WebBrowsers.Unknown && !browsers.Contains(browser))
                            browsers.Add(browser);
                    }
                }
            }
            return browsers;
        }

        private static WebBrowsers BrowserFromName(string name)
        {
            name = name.ToLower();
            if (name.Contains("chrome")) return WebBrowsers.Chrome;
            if (name.Contains("firefox")) return WebBrowsers.FireFox;
            if (name.Contains("iexplore")) return WebBrowsers.IExplore;
            if (name.Contains("edge")) return WebBrowsers.MicrosoftEdge;
            if (name.Contains("opera")) return WebBrowsers.Opera;
            if (name.Contains("safari")) return WebBrowsers.Safari;
            return WebBrowsers.Unknown;
        }

        /// <summary>
        /// Opens the URL in the desktop's default browser: the shell's on Windows, xdg-open elsewhere.
        /// </summary>
        public static void StartBrowserProcess(string url, WebBrowsers browser)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            else
                Process.Start("xdg-open", url);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethodName()
        {
            return new StackFrame(1).GetMethod().Name;
        }

        /// <summary>
        /// The parts of the start-up event: one part naming the product and its version.
        /// </summary>
        public static string[] CheckAndLogEvents()
        {
            return new[] { TalneniaFolderPaths.CompanyNameProduct + " " + talnenia.Controller.Utils.GetCurrentProductVersion() };
        }

        /// <summary>
        /// The install location from the product's uninstall entry, or defaultPath.
        /// </summary>
        public static string GetInstalledProductPath(string defaultPath, string uninstallGuid)
        {
            using (RegistryKey key = OpenUninstallKey(uninstallGuid))
            {
                return key?.GetValue("InstallLocation") as string ?? defaultPath;
            }
        }

        /// <summary>
        /// True when the System Checkup uninstall entry is registered under its product name.
        /// </summary>
        public static bool GetSCUProductPropertiesFromRegistry(out string uninstallGuid, out string displayName)
        {
            uninstallGuid = ApplicationConstants.SCUInstallerGUID;
            using (RegistryKey key = OpenUninstallKey(uninstallGuid))
            {
                displayName = key?.GetValue("DisplayName") as string ?? "";
            }
            return displayName == ApplicationConstants.SCUProductName;
        }

        private static RegistryKey OpenUninstallKey(string uninstallGuid)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                return baseKey.OpenSubKey(UninstallRootPath + @"\" + uninstallGuid);
            }
        }

        /// <summary>
        /// DateTime.MinValue when no toaster has been displayed or the file cannot be read.
        /// </summary>
        public static DateTime ReadLastToasterDisplayDateTime()
        {
            DateTime displayed;
            try
            {
                if (File.Exists(LastToasterDisplayDateTimeFile) &&
                    DateTime.TryParse(File.ReadAllText(LastToasterDisplayDateTimeFile).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out displayed))
                    return displayed;
            }
            catch (Exception ex)
            {
                Logging.Log(GetCurrentMethodName(), ex, Category.Exception, Priority.Low, false);
            }
            return DateTime.MinValue;
        }

        public static void DeleteToasterDisplayDateTimeFile()
        {
            try
            {
                File.Delete(LastToasterDisplayDateTimeFile);
            }
            catch (Exception ex)
            {
                Logging.Log(GetCurrentMethodName(), ex, Category.Exception, Priority.Low, false);
            }
        }

        /// <summary>
        /// The started process, or null when it could not be started.
        /// </summary>
        public static Process OpenWithStartInfo(string fileName, string arguments)
        {
            try
            {
                return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(fileName) });
            }
            catch (Exception ex)
            {
                Logging.Log(GetCurrentMethodName() + " " + fileName, ex, Category.Exception, Priority.Medium, false);
                return null;
            }
        }
    }
}
