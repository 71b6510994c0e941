using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using talnenia.Common;
using talnenia.Controller;
using talnenia.InstallerCommon;

namespace InstallerSMUDUI
{
	/// <summary>
	/// The install logic behind the installer window's callbacks: copies the product files of the
	/// payload folder into the install folder and keeps the product's uninstall entry.
	/// </summary>
	public class ProductInstaller
	{
		private static string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + SmartUpdaterConstants.SMUninstallGUID;
		private const int VerboseLevel = 6;

		/// <summary>
		/// Where the installer keeps a copy of itself, outside the install folder, for the
		/// registered uninstall command.
		/// </summary>
		private static string InstallerCopyFolder = Path.Combine(TalneniaFolderPaths.AppDataFolder, "Installer");

		private readonly string payloadFolder;
		private readonly string defaultInstallFolder;
		private readonly string version;

		/// <summary>
		/// Each step, with the file and the percent done.
		/// </summary>
		public event EventHandler<ControlEventArgs> ControlEvent;

		public ProductInstaller(string payloadFolder, string defaultInstallFolder, string version)
		{
			this.payloadFolder = payloadFolder;
			this.defaultInstallFolder = defaultInstallFolder;
			this.version = version;
		}

		public bool IsInstalled
		{
			get
			{
				using (RegistryKey key = OpenUninstallKey(false))
				{
					return key != null;
				}
			}
		}

		/// <summary>
		/// Copies every payload file into the install folder, then registers the product there. The
		/// previous P360 path is carried as the window passes it.
		/// </summary>
		public int Install(bool IsUpgrade, string InstallPath, string oldP360InstallationPath)
		{
			try
			{
				if (!Directory.Exists(payloadFolder))
				{
					Raise("Payload folder not found: " + payloadFolder, 0);
					return (int)InstallResult.Failure;
				}

				string[] files = Directory.GetFiles(payloadFolder, "*", SearchOption.AllDirectories);
				for (int index = 0; index < files.Length; index++)
				{
					string target = CopyInto(payloadFolder, files[index], InstallPath);
					Raise((IsUpgrade ? "Updating " : "Installing ") + Path.GetFileName(target), (index + 1) * 100 / files.Length);
				}

				Register(InstallPath);
				return (int)InstallResult.Success;
			}
			catch (Exception ex)
			{
				Raise("Install failed: " + ex.Message, 0);
				return (int)InstallResult.Failure;
			}
		}

		/// <summary>
		/// Installs over the installed folder, or with AddProductOnly only registers the product there.
		/// </summary>
		public int Upgrade(bool AddProductOnly = false)
		{
			string installFolder = CommonUtil.GetInstalledProductPath(defaultInstallFolder, SmartUpdaterConstants.SMUninstallGUID);
			if (!AddProductOnly)
				return Install(true, installFolder, null);

			Register(installFolder);
			return (int)InstallResult.Success;
		}

		/// <summary>
		/// Removes the installed folder and the uninstall entry.
		/// </summary>
		public int Uninstall(bool UNINSTALLP360)
		{
			try
			{
				string installFolder = CommonUtil.GetInstalledProductPath(null, SmartUpdaterConstants.SMUninstallGUID);
				if (installFolder == null)
				{
					Raise("The product is not installed", 0);
					return (int)InstallResult.Failure;
				}

				Raise("Removing " + installFolder, 50);
				if (Directory.Exists(installFolder))
					Directory.Delete(installFolder, true);
				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				{
					baseKey.DeleteSubKeyTree(UninstallKeyPath, false);
				}
				Raise("Removed " + installFolder, 100);
				return (int)InstallResult.Success;
			}
			catch (Exception ex)
			{
				Raise("Uninstall failed: " + ex.Message, 0);
				return (int)InstallResult.Failure;
			}
		}

		/// <summary>
		/// Copies the installer's own files (its folder without the payload) into InstallerCopyFolder
		/// and registers that copy as the uninstall command, since the install folder holds no
		/// installer and uninstalling removes it.
		/// </summary>
		private void Register(string installFolder)
		{
			string installerFolder = Path.GetDirectoryName(payloadFolder);
			foreach (string file in Directory.GetFiles(installerFolder, "*", SearchOption.AllDirectories).Where(file => !file.StartsWith(payloadFolder + Path.DirectorySeparatorChar)))
				CopyInto(installerFolder, file, InstallerCopyFolder);

			using (RegistryKey key = OpenUninstallKey(true))
			{
				key.SetValue("DisplayName", ApplicationConstants.SMUDProductName);
				key.SetValue("DisplayVersion", version);
				key.SetValue("InstallLocation", installFolder);
				key.SetValue("UninstallString", "\"" + Path.Combine(InstallerCopyFolder, "InstallerSMUDUI.exe") + "\" /uninstall");
			}
			Raise("Registered " + ApplicationConstants.SMUDProductName + " in " + installFolder, 0);
		}

		/// <summary>
		/// Copies a file of sourceFolder to the same relative path under targetFolder, and returns that path.
		/// </summary>
		private static string CopyInto(string sourceFolder, string file, string targetFolder)
		{
			string target = Path.Combine(targetFolder, file.Substring(sourceFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target, true);
			return target;
		}

		private static RegistryKey OpenUninstallKey(bool create)
		{
			using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				return create ? baseKey.CreateSubKey(UninstallKeyPath) : baseKey.OpenSubKey(UninstallKeyPath);
			}
		}

		private void Raise(string text, int percent)
		{
			ControlEvent?.Invoke(this, new ControlEventArgs(VerboseLevel, text, true, percent));
		}
	}
}
