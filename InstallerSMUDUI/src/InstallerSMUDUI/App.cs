using System;
using System.IO;
using System.Reflection;
using System.Windows;
using InstallerUI;
using Microsoft.Win32;
using talnenia.Common;
using talnenia.InstallerCommon;

namespace InstallerSMUDUI
{
	/// <summary>
	/// The installer program: shows the installer window on the screen that fits this machine, with
	/// the install logic behind its callbacks.
	/// </summary>
	public class App : Application
	{
		/// <summary>
		/// The first release number of the .NET Framework 4.8.
		/// </summary>
		private const int DotNet48Release = 528040;
		private const string DotNet48DownloadUrl = "https://go.microsoft.com/fwlink/?linkid=2088631";

		[STAThread]
		public static void Main()
		{
			new App().Run();
		}

		/// <summary>
		/// Runs once the application's dispatcher is going, so that the screens' work can come back
		/// to the window's thread.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			var window = new InstallerWindow(new Brand(ApplicationConstants.SMUDProductName), version);
			var installer = new ProductInstaller(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Payload"), window.InstallFolder, version);
			var commandLine = new AppCommandLine();
			commandLine.Validate(e.Args);

			window.InitializeLocale(new Locale(InstallerSMUDUI.Properties.Resources.ResourceManager));
			window.InitializeUI();
			window.InitializeLogCallback(text =>
			{
				Directory.CreateDirectory(TalneniaFolderPaths.TempLogFolderPath);
				File.AppendAllText(TalneniaFolderPaths.InstallLogFile, text + Environment.NewLine);
			});

			string scuUninstallGuid, scuName;
			if (commandLine.IsUninstalling)
			{
				installer.ControlEvent += window.ControlUninstallEventCallback;
				window.InitializeUninstallCallback(installer.Uninstall);
				window.InitializeUninstallScreen(false);
			}
			else if (CommonUtil.GetSCUProductPropertiesFromRegistry(out scuUninstallGuid, out scuName))
			{
				window.InitializeConflictingProductScreen(scuName);
			}
			else if (!IsDotNet48Installed())
			{
				window.InitializeDotNetInstaller(() => CommonUtil.StartBrowserProcess(DotNet48DownloadUrl, WebBrowsers.Unknown));
			}
			else
			{
				installer.ControlEvent += window.ControlEventCallback;
				if (installer.IsInstalled)
					window.InitializeUpgradeCallback(installer.Upgrade, true);
				else
					window.InitializeInstallCallback(installer.Install);
				window.InitializeInstallScreen1(false);
			}

			window.Show();
		}

		private static bool IsDotNet48Installed()
		{
			using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
			{
				return key?.GetValue("Release") is int release && release >= DotNet48Release;
			}
		}
	}
}
