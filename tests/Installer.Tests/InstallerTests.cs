/*
 * Exercises ProductInstaller end to end against the real file system and the 64-bit HKLM registry
 * view. A temporary Setup folder with a payload is installed, checked, repaired by Upgrade and
 * then uninstalled from the copy that the uninstall entry points to. Further tests check that a
 * missing payload folder fails without creating anything, and read the installer's text through
 * Locale. The tests need write access under HKLM, and they leave the uninstall entry and temporary
 * folders behind if they fail midway.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using InstallerSMUDUI;
using Microsoft.Win32;
using talnenia.Common;
using talnenia.Controller;
using talnenia.InstallerCommon;
using Xunit;

namespace Installer.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// Returns null when the entry is absent; the base key is disposed here, but the returned
        /// subkey stays open, so callers must dispose it.
        /// </summary>
        private static RegistryKey OpenUninstallEntry()
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                return baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + SmartUpdaterConstants.SMUninstallGUID);
            }
        }

        [Fact]
        public void Install_CopiesThePayloadAndRegistersIt_UninstallRemovesBoth()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string payload = Path.Combine(root, "Setup", "Payload"), installFolder = Path.Combine(root, "Program");
            Directory.CreateDirectory(Path.Combine(payload, "data"));
            // The installer executable sits beside Payload, one level up; its content "installer"
            // lets the test recognise the copy that is registered for uninstall.
            File.WriteAllText(Path.Combine(root, "Setup", "InstallerSMUDUI.exe"), "installer");
            foreach (string file in new[] { "SystemMechanic.exe", "SMCommon.dll", "ActiveCare.exe", Path.Combine("data", "defs.dat") })
                File.WriteAllText(Path.Combine(payload, file), file);
            var installer = new ProductInstaller(payload, installFolder, "1.2.3.4");
            var percents = new List<int>();
            // Only nonzero percents are kept; with four payload files, the expected sequence of
            // 25, 50, 75 and 100 is 100/4 per file.
            installer.ControlEvent += (sender, e) => { if (e.Percent != 0) percents.Add(e.Percent); };

            Assert.Equal((int)InstallResult.Success, installer.Install(false, installFolder, null));

            Assert.Equal(new[] { 25, 50, 75, 100 }, percents);
            // Each file's content is its own relative path, so this confirms that the file in the
            // subfolder landed in the matching subfolder.
            Assert.Equal("data/defs.dat".Replace('/', Path.DirectorySeparatorChar), File.ReadAllText(Path.Combine(installFolder, "data", "defs.dat")));
            Assert.Equal(4, Directory.GetFiles(installFolder, "*", SearchOption.AllDirectories).Length);
            Assert.True(installer.IsInstalled);
            string uninstaller;
            using (var entry = OpenUninstallEntry())
            {
                Assert.Equal(installFolder, entry.GetValue("InstallLocation"));
                Assert.Equal("1.2.3.4", entry.GetValue("DisplayVersion"));
                // The command quotes the executable path, so splitting on quotes puts the path at
                // index 1: "C:\x\InstallerSMUDUI.exe" /uninstall gives C:\x\InstallerSMUDUI.exe.
                uninstaller = ((string)entry.GetValue("UninstallString")).Split('"')[1];
            }
            // The registered command starts a copy of the installer kept outside the install folder, without the payload.
            string copyFolder = Path.GetDirectoryName(uninstaller);
            Assert.Equal("installer", File.ReadAllText(uninstaller));
            Assert.False(copyFolder.StartsWith(installFolder) || Directory.Exists(Path.Combine(copyFolder, "Payload")));

            // Removing one installed file checks that Upgrade restores what is missing.
            File.Delete(Path.Combine(installFolder, "SMCommon.dll"));
            Assert.Equal((int)InstallResult.Success, installer.Upgrade(false));
            Assert.True(File.Exists(Path.Combine(installFolder, "SMCommon.dll")));

            // "/uninstall" from that copy, as App joins it there.
            var copy = new ProductInstaller(Path.Combine(copyFolder, "Payload"), installFolder, "1.2.3.4");
            Assert.Equal((int)InstallResult.Success, copy.Uninstall(false));
            Assert.False(Directory.Exists(installFolder));
            Assert.Null(OpenUninstallEntry());
            // The uninstaller copy outlives its own uninstall, and a second uninstall fails
            // because nothing is installed any more; the test deletes the copy itself.
            Assert.True(File.Exists(uninstaller));
            Assert.Equal((int)InstallResult.Failure, copy.Uninstall(false));
            Directory.Delete(root, true);
            Directory.Delete(copyFolder, true);
        }

        [Fact]
        public void Install_WithoutAPayloadFolderFails()
        {
            // The same missing path serves as both payload and install folder, so the final check
            // also shows that a failed install creates no install folder.
            string missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var installer = new ProductInstaller(missing, missing, "1.0");

            Assert.Equal((int)InstallResult.Failure, installer.Install(false, missing, null));
            Assert.False(Directory.Exists(missing));
        }

        [Fact]
        public void Locale_GetString_GivesTheProgramsTextOrTheKey()
        {
            var locale = new Locale(new ResourceManager("InstallerSMUDUI.Properties.Resources", typeof(ProductInstaller).Assembly));

            // A braced placeholder comes back unfilled, and an unknown key comes back as the key
            // itself.
            Assert.Contains("{ConflictingProduct}", locale.GetString("ConflictTitle_TextBlock1"));
            Assert.Equal("Update Now", locale.GetString("Update_Now"));
            Assert.Equal("NoSuchText", locale.GetString("NoSuchText"));
        }
    }
}
