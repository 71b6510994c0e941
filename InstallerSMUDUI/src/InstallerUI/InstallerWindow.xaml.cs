using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using talnenia.InstallerCommon;

namespace InstallerUI
{
	/// <summary>
	/// Interaction logic for InstallerWindow.xaml
	/// </summary>
	public partial class InstallerWindow : Window
	{
		public delegate void ClosedCallback(object sender, EventArgs args);
		public delegate int InstallCallback(bool IsUpgrade, string InstallPath, string oldP360InstallationPath);
		public delegate int UninstallCallback(bool UNINSTALLP360);
		public delegate int UpgradeCallback(bool AddProductOnly = false);
		public delegate void LogCallback(String text);
		public delegate void InstallDotNetCallback();


		/// <summary>
		/// This value is shown as the final percentage once a callback reports 100 or more.
		/// </summary>
		int InstallProgressLimit = 100;
		int VerboseDisplay = 4;
		int VerboseLog = 6;

		// callbacks supplied by the install logic
		LogCallback Log = null;
		InstallCallback Execute_Install = null;
		UpgradeCallback Execute_Upgrade = null;
		UninstallCallback Execute_Uninstall = null;
		ClosedCallback InstallerWindow_Closed = null;

		bool isUpgrade = false;
		bool thisProductInstalled = false;
		public bool Canceled = false;

		private string ProductName;
		private string ProductVersion;
		private Locale Locale;

		public string InstallFolder = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
			"talnenia technologies",
			"System Mechanic");

		/// <summary>
		/// InitializeComponent must run first, because the named elements are null until then.
		/// </summary>
		public InstallerWindow(Brand brand, string version)
		{
			InitializeComponent();

			percentValue.Text = "0%";
			this.ProductName = brand.ProductName;
			this.ProductVersion = version;
			
			closeButton.Click += OnClose;
			closeButton1.Click += OnClose;
			closeButton2.Click += OnClose;
			ConflictCloseButton.Click += OnClose;
			CancelUninstallButton.Click += OnClose;
		}

		private void OnClose(object sender, RoutedEventArgs e)
		{
			// Only a close from the first screen counts as a cancel. Closing from the conflict or
			// prerequisite screens leaves Canceled false.
			if (screen1.IsVisible)
			{
				Canceled = true;
			}
			this.Close();
		}

		async Task Install()
		{
			if (isUpgrade)
			{
				await Task.Run(() =>
				{
					// The flag is inverted: when this product is not installed yet, the upgrade
					// callback is asked to add the product only. The callback's int result is
					// discarded here.
					return Execute_Upgrade(!thisProductInstalled);
				});
			}
			else
			{
				await Task.Run(() =>
				{
					// A fresh install always targets InstallFolder and passes no previous path.
					return Execute_Install(false, InstallFolder, null);
				});
			}
		}

		async Task Uninstall(bool uninstallP360)
		{
			await Task.Run(() =>
			{
				return Execute_Uninstall(uninstallP360);
			});
		}

		private void ShowScreen(FrameworkElement screen)
		{
			if (screen == null)
			{
				return;
			}
			// Hiding every screen before showing one keeps exactly one visible. A null argument
			// leaves the current screen unchanged.
			screen1.Visibility = Visibility.Collapsed;
			screen2.Visibility = Visibility.Collapsed;
			UninstallScreen.Visibility = Visibility.Collapsed;
			GoogleInstallScreen.Visibility = Visibility.Collapsed;
			ConflictDetected.Visibility = Visibility.Collapsed;
			DotNetScreen.Visibility = Visibility.Collapsed;
			screen.Visibility = Visibility.Visible;
		}

		public void ControlEventCallback(object sender, ControlEventArgs e)
		{
			// This is run on a different thread from other installer logic such as screen layout control.
			// As a result, all UI changes need to be dispatched.

			if (e.DebugLevel >= VerboseLog)
			{
				Log(e.Text);
			}
			if (e.Display && e.DebugLevel >= VerboseDisplay)
			{
				// Invoke blocks the worker thread until the UI thread has applied the text, so
				// messages appear in order.
				installInProgresstext.Dispatcher.Invoke(DispatcherPriority.Background, (System.Action)(() =>
				{
					installInProgresstext.Text = e.Text;
				}));
			}
			// A percent of zero is skipped, so the last shown value stays instead of resetting to
			// 0%.
			if (e.Percent != 0)
			{
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					percentValue.Text = string.Format("{0}%", e.Percent);
				}));
			}
			if (e.Percent >= 100)
			{
				if (InstallProgressLimit <= 100)
				{
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						percentValue.Text = string.Format("{0}%", InstallProgressLimit);
					}));
					System.Threading.Thread.Sleep(1000);
				}
			}
		}

		public void ControlUninstallEventCallback(object sender, ControlEventArgs e)
		{
			// This is run on a different thread from other installer logic such as screen layout control.
			// As a result, all UI changes need to be dispatched.

			if (e.Percent != 0)
			{
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					percentValue1.Text = string.Format("{0}%", e.Percent);
				}));
			}
			if (e.DebugLevel >= VerboseLog)
			{
				Log(e.Text);
			}
		}

		// Set trigger for DotNet Install case
		public void InitializeDotNetInstaller(InstallDotNetCallback _idn)
		{
		   ShowScreen(DotNetScreen);

			// Set up the dotNet button OnClick
			DotNetYesButton.Click += (object e, RoutedEventArgs ar) =>
			{
				// The prerequisite callback runs synchronously on the UI thread, and the window
				// closes only after it returns.
				_idn();
				this.Close();
			};

			// set up the Cancel button OnClick
			DotNetNoButton.Click += (object e, RoutedEventArgs ar) =>
			{
				this.Close();
			};
		}

		public void InitializeInstallScreen1(bool bSMFree)
		{
			if (bSMFree)
			{
				// Locale must already be set through InitializeLocale, or this lookup dereferences
				// null. The same applies to the upgrade and conflict initializers.
				subtitleText.Text = Locale.GetString("subtitleTextFree");
				subtitleText.FontSize = 14;
			}
			this.ShowScreen(screen1);
		}

		private async void InitializeInstallScreen2(object sender, RoutedEventArgs e)
		{
			// The preparing text is set before the screen switch, so the progress screen never
			// appears blank.
			installInProgresstext.Text = Locale.GetString("ProgressInstallPreparing");
			this.ShowScreen(screen2);
			// Once the install begins, there is no longer the option to close early, which would
			// leave behind a partial installation. Elements like this close button are disabled.
			this.closeButton.IsEnabled = false;

			// Awaiting keeps the UI thread free for the progress callbacks, which dispatch back
			// onto it.
			await this.Install();

			this.closeButton.IsEnabled = true;
			this.Close();
		}

		private void InitializeChromeInstallScreen()
		{
			ShowScreen(GoogleInstallScreen);
		}

		public async void InitializeUninstallScreen(bool uninstallP360)
		{
			ShowScreen(UninstallScreen);

			// Once the uninstall begins, there is no longer the option to close early, which would
			// leave behind partial uninstall. Elements like this close button are disabled.
			this.closeButton.IsEnabled = false;

			// Same as the install path: the work runs on a pool thread while this screen stays
			// responsive.
			await this.Uninstall(uninstallP360);

			this.closeButton.IsEnabled = true;
			this.Close();
		}

		/// <summary>
		/// Hook up with the Install logic
		/// call the _c callback method to perform the installation
		/// </summary>
		public void InitializeInstallCallback(InstallCallback _c)
		{
			this.Execute_Install = new InstallCallback(_c);
		}

		/// <summary>
		/// Hook up with the Install logic
		/// call the _c callback method to perform the Upgrade
		/// </summary>
		public void InitializeUpgradeCallback(UpgradeCallback _c, bool _thisProductInstalled = false)
		{
			this.isUpgrade = true;
			this.thisProductInstalled = _thisProductInstalled;
			this.Execute_Upgrade = new UpgradeCallback(_c);
			// Because the button text and agreement texts are replaced here, call this after
			// InitializeLocale.
			this.installButton.Content = Locale.GetString("Update_Now");
			this.agreeText.Text = Locale.GetString("agreeTextUpdateNow");
			this.InstallCannotCancel.Text = Locale.GetString("UpdateCannotCancel");
		}


		public void InitializeUninstallCallback(UninstallCallback _c)
		{
			Execute_Uninstall = new UninstallCallback(_c);
		}

		public void InitializeLogCallback(LogCallback _l)
		{
			Log = new LogCallback(_l);
		}

		public void Initialize_ClosedCallback(ClosedCallback _c)
		{
			InstallerWindow_Closed = new ClosedCallback(_c);
			// Each call adds another handler to Closed; an earlier one is not removed.
			this.Closed += new EventHandler(InstallerWindow_Closed);
		}

		public void InitializeConflictingProductScreen(string conflictingProduct)
		{
			// The token is replaced literally; e.g. "{ConflictingProduct} is installed" with "Foo"
			// gives "Foo is installed".
			conflictingText.Text = Locale.GetString("ConflictTitle_TextBlock1").Replace("{ConflictingProduct}", conflictingProduct);
			ShowScreen(ConflictDetected);
		}

		public void InitializeUI()
		{
			InstallerWindowDefaultGrid.Visibility = Visibility.Visible;
			// With no system chrome, the header drag handlers below are the only way to move the
			// window.
			MasterWindow.WindowStyle = WindowStyle.None;
			MasterWindow.Visibility = Visibility.Visible;


			// Allows user to drag the window around the screen.
			HeaderGrid.MouseLeftButtonDown += (object e, MouseButtonEventArgs ar) => { DragMove(); };
			HeaderGrid1.MouseLeftButtonDown += (object e, MouseButtonEventArgs ar) => { DragMove(); };
			HeaderGrid2.MouseLeftButtonDown += (object e, MouseButtonEventArgs ar) => { DragMove(); };
			HeaderGrid3.MouseLeftButtonDown += (object e, MouseButtonEventArgs ar) => { DragMove(); };
			

			closeButton.Click += (object e, RoutedEventArgs ar) => { this.Close(); };


			// Title text = product name plus version
			string TitleText = string.Format("{0} {1} Installer", ProductName, ProductVersion);
			MasterWindow.Title = TitleText;
			TitleInstall.Text = TitleText;
			Title1.Text = TitleText;
			Title2.Text = TitleText;
			Title3.Text = TitleText;
			TitleUninstall.Text = TitleText;
			ProductNameText.Text = ProductName; // Shorter name for later in the sequence.
		}

		public void InitializeLocale(Locale _l)
		{
			this.Locale = _l;
			// The whole window tree is passed, so every screen's texts are localized in one call.
			this.Locale.InitializeGridTreeForLocale(this.InstallerWindowDefaultGrid, null);
		}


		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			if (e.Uri.AbsoluteUri.IndexOf("IGNORED", StringComparison.OrdinalIgnoreCase) < 0)
			{
				// With .NET Framework defaults this hands the URI to the shell, which opens the
				// default browser. Links still holding the placeholder URI, whose host Uri
				// lowercases, are never opened.
				Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			}
			// Marking the event handled stops WPF from trying to navigate the hosting window
			// itself.
			e.Handled = true;
		}
	}
}
