/*
 * Tests for SafeWebInstallUtils and SWBrowserDetailsList: which install URL is opened for the
 * default browser, where an installed extension is looked for under the user profile, and how
 * registered browsers are listed. The constructor puts stub programs on PATH and points
 * URL_OPENER_LOG at a temp file, and OpenedUrls reads that file back as one line per opened URL.
 * The default browser is chosen by writing the per-user UserChoice Progid value before each call.
 * Dispose clears the entitlements and deletes the profile folders the tests create, so extension
 * folders made by one test cannot make detection pass in another.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using talnenia.Common;
using Xunit;

namespace SMCommon.Tests
{
    public class SafeWebTests : IDisposable
    {
        /// <summary>
        /// One log path shared by every test; xUnit runs the tests of one class one after another,
        /// so the deletion in the constructor gives each test an empty log.
        /// </summary>
        private static readonly string UrlLog = Path.Combine(Path.GetTempPath(), "talnenia-test-urls.txt");
        private static readonly string Profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        /// <summary>
        /// This folder lies under Profile\AppData, so once Dispose has deleted AppData the
        /// Directory.Exists check skips it; it is listed for the case where AppData was already
        /// gone.
        /// </summary>
        private static readonly string FirefoxProfiles = Path.Combine(Profile, @"AppData\Roaming\Mozilla\Firefox\Profiles");
        private readonly SafeWebInstallUtils safeWeb = new SafeWebInstallUtils();

        public SafeWebTests()
        {
            // The stubs must be on PATH before safeWeb opens anything, or real programs would be
            // launched.
            TestMachine.UseStubsOnPath();
            Environment.SetEnvironmentVariable("URL_OPENER_LOG", UrlLog);
            File.Delete(UrlLog);
        }

        public void Dispose()
        {
            // Null is passed for every entitlement these tests set, so a URL or flag from one test
            // does not carry into the next.
            foreach (string name in new[] { "ChromeSafeWebInstallUrl", "EdgeSafeWebInstallUrl", "FirefoxSafeWebInstallUrl", "PrivateSearchUpsellEnabled" })
                TestStore.SetEntitlement(name, null);
            foreach (string folder in new[] { Path.Combine(Profile, "AppData"), FirefoxProfiles })
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
        }

        private static void SetDefaultBrowser(string progId)
        {
            // CreateSubKey opens the key or creates it, so this works on a machine where no
            // default browser was ever chosen; the using closes the handle right after the write.
            using (var userChoice = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                userChoice.SetValue("Progid", progId);
            }
        }

        /// <summary>
        /// Polls at most 50 times at 100 ms, about five seconds, until the log holds at least
        /// expected lines, then returns whatever it holds, which can be fewer or more; with no log
        /// it gives an empty array, so a timeout shows up as a failed assert rather than an
        /// exception.
        /// </summary>
        private static string[] OpenedUrls(int expected)
        {
            for (int tries = 0; tries < 50 && (!File.Exists(UrlLog) || File.ReadAllLines(UrlLog).Length < expected); tries++)
                Thread.Sleep(100);
            return File.Exists(UrlLog) ? File.ReadAllLines(UrlLog) : new string[0];
        }

        [Fact]
        public void InstallExtension_OpensTheInstallUrlOfTheDefaultBrowser()
        {
            TestStore.SetEntitlement("ChromeSafeWebInstallUrl", "https://safeweb.test/chrome");
            TestStore.SetEntitlement("EdgeSafeWebInstallUrl", "https://safeweb.test/edge");
            TestStore.SetEntitlement("FirefoxSafeWebInstallUrl", "https://safeweb.test/firefox");

            // The Firefox ProgId here carries a suffix while the next test uses bare FirefoxURL,
            // so both spellings must be taken as Firefox.
            foreach (string progId in new[] { "ChromeHTML", "MSEdgeHTM", "FirefoxURL-308046B0AF4A39CB" })
            {
                SetDefaultBrowser(progId);
                Assert.True(safeWeb.InstallExtension());
            }
            // The three launches may reach the log in any order, so the URLs are sorted before
            // comparing them to the alphabetical list.
            Assert.Equal(new[] { "https://safeweb.test/chrome", "https://safeweb.test/edge", "https://safeweb.test/firefox" }, OpenedUrls(3).OrderBy(url => url));

            // An IE ProgId and an unknown ProgId both give false; the count of three checked at
            // the end proves that neither opened a URL.
            SetDefaultBrowser("IE.HTTP");
            Assert.False(safeWeb.InstallExtension());
            SetDefaultBrowser("SomeBrowserURL");
            Assert.False(safeWeb.InstallExtension());

            // With the Chrome URL cleared the call still returns true but only logs; the
            // half-second sleep gives any stray launch time to reach the log before the count is
            // checked to still be three.
            TestStore.SetEntitlement("ChromeSafeWebInstallUrl", null);
            SetDefaultBrowser("ChromeHTML");
            Assert.True(safeWeb.InstallExtension());
            Assert.EndsWith("Chrome install URL for SafeWeb is null or empty", TestMachine.LastLogLine());
            Thread.Sleep(500);
            Assert.Equal(3, OpenedUrls(3).Length);
        }

        [Fact]
        public void IsSafeWebExtInstalled_LooksInTheDefaultBrowsersProfile_CheckSafeWebEventLogsTheState()
        {
            SetDefaultBrowser("ChromeHTML");
            Assert.False(safeWeb.IsSafeWebExtInstalled());
            TestStore.SetEntitlement("PrivateSearchUpsellEnabled", 0);
            // CheckSafeWebEvent writes one log line per state: disabled when
            // PrivateSearchUpsellEnabled is 0, enabled but not installed, and already installed
            // once the folder exists.
            safeWeb.CheckSafeWebEvent();
            Assert.EndsWith("Module is disabled", TestMachine.LastLogLine());
            TestStore.SetEntitlement("PrivateSearchUpsellEnabled", 1);
            safeWeb.CheckSafeWebEvent();
            Assert.EndsWith("Module is enabled and extension is not installed!", TestMachine.LastLogLine());

            // An empty directory named after the extension under the Default profile's Extensions
            // folder is enough for Chrome detection.
            Directory.CreateDirectory(Path.Combine(Profile, "AppData", "Local", "Google", "Chrome", "User Data", "Default", "Extensions", "lnabdbdbpadkdlcdjocfelinaknphpia"));
            Assert.True(safeWeb.IsSafeWebExtInstalled());
            safeWeb.CheckSafeWebEvent();
            Assert.EndsWith("Extension already installed", TestMachine.LastLogLine());

            // The Chrome folder still exists, yet the result is false, so only the default
            // browser's profile is looked at.
            SetDefaultBrowser("MSEdgeHTM");
            Assert.False(safeWeb.IsSafeWebExtInstalled());
            Directory.CreateDirectory(Path.Combine(Profile, "AppData", "Local", "Packages", "Microsoft.MicrosoftEdge_8wekyb3d8bbwe", "User Data", "Default", "Extensions", "kpleldidgeogpbipncidfdcibaadlmbd"));
            Assert.True(safeWeb.IsSafeWebExtInstalled());

            SetDefaultBrowser("FirefoxURL");
            Directory.CreateDirectory(Path.Combine(FirefoxProfiles, "abc.default"));
            // A Firefox profile folder alone is not enough; an extensions.json in it, even one
            // holding only {}, makes the check pass.
            Assert.False(safeWeb.IsSafeWebExtInstalled());
            File.WriteAllText(Path.Combine(FirefoxProfiles, "abc.default", "extensions.json"), "{}");
            Assert.True(safeWeb.IsSafeWebExtInstalled());
        }

        /// <summary>
        /// The list's tool-id indexer. ToolEnum is an embedded interop type, which other assemblies cannot name.
        /// </summary>
        private static SWBrowserDetails ForTool(SWBrowserDetailsList list, int toolId)
        {
            // The enum type is looked up by name in the assembly that defines the list, and the
            // int is turned into that enum with Enum.ToObject so the matching Item indexer
            // overload can be invoked.
            System.Type toolEnum = typeof(SWBrowserDetailsList).Assembly.GetType("talnenia.SDK.Interop.ToolEnum");
            return (SWBrowserDetails)typeof(SWBrowserDetailsList).GetProperty("Item", new[] { toolEnum }).GetValue(list, new[] { System.Enum.ToObject(toolEnum, toolId) });
        }

        [Fact]
        public void SWBrowserDetailsList_ListsTheInstalledBrowsersInOrderAndKeepsTheirFlags()
        {
            // Both hives are cleared, the false argument meaning no error when a key is missing,
            // so only the four names created under the machine hive are seen.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Clients\StartMenuInternet", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Clients\StartMenuInternet", false);
            using (var clients = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
            {
                foreach (string name in new[] { "Microsoft Edge", "FIREFOX.EXE", "Google Chrome", "IEXPLORE.EXE" })
                    clients.CreateSubKey(name).Dispose();
            }
            var list = new SWBrowserDetailsList();
            list.Init();

            // The names are created in another order than the list gives them, so Init sets the
            // order itself rather than following the registry.
            Assert.Equal(new[] { WebBrowsers.Chrome, WebBrowsers.FireFox, WebBrowsers.IExplore, WebBrowsers.MicrosoftEdge }, list.Select(details => details.Browser).ToArray());
            // Traced through the asserts: 30000 maps to Chrome, 30010 to FireFox, 30030 to
            // IExplore and 30040 to Edge, while 30020 and 31000 give null.
            Assert.Equal(WebBrowsers.FireFox, ForTool(list, 30010).Browser);
            Assert.Equal(WebBrowsers.IExplore, ForTool(list, 30030).Browser);
            Assert.Null(ForTool(list, 30020));
            Assert.Null(ForTool(list, 31000));

            // Flags are set once through the indexer and once through GetDetails; after a second
            // Init the count is still 4 and both flags survive, so Init adds no duplicates and
            // keeps existing entries.
            ForTool(list, 30000).IsProtectionEnabled = true;
            list.GetDetails(WebBrowsers.MicrosoftEdge).IsClearingScheduled = true;
            list.Init();

            Assert.Equal(4, list.Count);
            Assert.True(ForTool(list, 30000).IsProtectionEnabled);
            Assert.True(ForTool(list, 30040).IsClearingScheduled);
            Assert.False(list.GetDetails(WebBrowsers.FireFox).IsProtectionEnabled);
            Assert.True(list.IsClearingScheduled());
        }
    }
}
