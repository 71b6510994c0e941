using System.IO;

namespace SMCommon
{
	/// <summary>
	/// Shared paths and command-line strings for launching tools and switching app panels.
	/// </summary>
	public class SMConstants
	{
		public SMConstants()
		{
		}

		/// <summary>
		/// Resolved from the app's base directory, so every path below follows the install folder.
		/// </summary>
		public static string AppLocation
		{
			get
			{
				return System.AppDomain.CurrentDomain.BaseDirectory;
			}
		}

		/// <summary>
		/// The system drive as WMI names it ("C:" on Windows); "/" where there are no drive letters.
		/// </summary>
		public static string SystemDrive = System.Environment.GetEnvironmentVariable("SystemDrive") ?? "/";

		public static string CommandExe = "cmd.exe";
        /// <summary>
        /// Static initialisers run in textual order. This path must stay above the command strings
        /// that concatenate it, or they would be built with null.
        /// </summary>
        public static string PDFsFilterInfPath = Path.Combine(AppLocation, @"profile_servers\MyPDFs\PDFScanner\KFiltrV6_64_bitOnly.inf");
        public static string PDFsFilterSysPath = Path.Combine(AppLocation, @"profile_servers\MyPDFs\PDFScanner\KFiltrV6_64_bitOnly.sys");
        public static string PDFsFilterInf = @"rundll32.exe setupapi.dll,InstallHinfSection DefaultInstall 132 " + PDFsFilterInfPath;
		public static string NetStartPDFsFilter = "net start \"PDF filter V6\"";

		public static string RUNDLL32Exe = "rundll32.exe";
		public static string UninstallPDFsFilterInf = @"rundll32.exe setupapi.dll,InstallHinfSection DefaultUninstall 132 " + PDFsFilterInfPath;
		/// <summary>
		/// Chained with "&amp;", so it only works when run through cmd.exe, not as a direct process
		/// start.
		/// </summary>
		public static string UninstallNetStopPDFsFilter = "net stop \"PDF filter V6\" & sc delete \"PDF Filter V6\"";

		public static string RegSvr32Exe = "regsvr32.exe";
		/// <summary>
		/// The leading space lets this be appended straight after an executable path.
		/// </summary>
		public static string TalneniaToolServiceArgs = " -instimp notoll";

		/// <summary>
		/// The DLL path is quoted so a base directory containing spaces stays one regsvr32
		/// argument. /S runs silently; /u unregisters.
		/// </summary>
		public static string RegisterIncinerator = "\"" + Path.Combine(AppLocation, @"IncineratorHook.dll") + "\" /S";
		public static string UnRegisterIncinerator = "\"" + Path.Combine(AppLocation, @"IncineratorHook.dll") + "\" /u";        


        public static string CloseApp = "-ca";

		// These commands respectively cause Active Care to show the App or the Scan panel
		public static string AVDisplaySS = "-av ss";
		public static string AVDisplaySM = "-av sm";
		public static string AVScanSM = "-av ssm";

		public static string PGNavView = "-pg view";
		public static string PGNavTrackers = "-pg trackers";

		// These commands cause First Look to display results of the SecurityScan or the device setting page
		public static string AVDisplaySSScan = "-av ss scan";
		public static string AVDisplaySSSettings = "-av ss settings";

		// These 2 commands are used to determine if PG or MK are installed
		public static string PGInstalled = "-pg installed";
		public static string MKInstalled = "-mk installed";

		public static string SMDeepScan = "-av deep";
		public static string SMByPass = "-av bypass";

        public static string TrayAppProcessName = "ActiveCareTrayApp";

        public static string SCUAppProcessName = "SettingsApp";

        public static string GovernorFilesName = "luagovernor";

        public static string MPNSExecutableName = "MaliciousNetworkSlayer";

        public static string SOSnapshot = "-censys";
	}
}
