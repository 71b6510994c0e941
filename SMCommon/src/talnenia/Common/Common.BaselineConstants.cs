/*
 * Holds the app's fixed names and values: command verbs, entitlement field keys, exit codes,
 * product GUIDs and titles, registry roots and folder paths. AppCommandLine registers its switches
 * on top of CommandLine and exposes them as typed properties; each property looks its entry up
 * again on every read. The command names in CommandConstants are shared by the Is* checks and the
 * matching output-path properties. TalneniaFolderPaths builds its paths from static fields in
 * declaration order. Its static constructor then fills two process environment variables if they
 * are missing, so any code that first reads one of its fields, ApplicationConstants included,
 * triggers that side effect.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace talnenia.Common
{
    /// <summary>
    /// These are the parameter names that GetParameter looks up; each Is* property in
    /// AppCommandLine and its matching output-path property share one of them, so renaming one
    /// changes both.
    /// </summary>
    public static class CommandConstants
    {
        public static string Analyze = "analyze";
        public static string Repair = "repair";
        public static string EntitlementInfo = "entitlementinfo";
        public static string ActiveCare = "activecare";
        public static string ActiveCare2 = "activecare2";
        public static string Automation = "automation";
        public static string DebugLog = "debuglog";
    }

    public class AppCommandLine : CommandLine
    {
        /// <summary>
        /// Registers seven switches with empty strings for the other three arguments; the other
        /// names read below are looked up without being added here.
        /// </summary>
        public AppCommandLine()
        {
            AddParameter("forceactivecare", "", "", "");
            AddParameter("forceavdefs", "", "", "");
            AddParameter("uninstall", "", "", "");
            AddParameter("activationemail", "", "", "");
            AddParameter("activationkey", "", "", "");
            AddParameter("forceexit", "", "", "");
            AddParameter("notray", "", "", "");
        }

        #region Public Features Command line parameters

        public string MachineID
        {
            get
            {
                // A bare "machineid" switch with no value yields a generated string, a given value
                // is returned unchanged, and an absent switch yields an empty string.
                CommandLine.Parameter item = GetParameter("machineid");

                if (item != null && item.IsSpecified)
                {
                    if (string.IsNullOrEmpty(item.Value))
                    {
                        // Utils.GetRandomString is called again on every read in this case, so
                        // read the property once and keep the result if one id must be reused.
                        return talnenia.Controller.Utils.GetRandomString();
                    }
                    else
                    {
                        return item.Value;
                    }
                }
                else
                {
                    // default
                    return "";
                }
            }
        }

        public bool IsActiveCare
        {
            get
            {
                // Returns true whenever GetParameter finds an entry, without checking IsSpecified,
                // unlike ForceActiveCare below.
                return (GetParameter(CommandConstants.ActiveCare) != null);
            }
        }

        /// <summary>
        /// Tests only the "activecare2" entry; IsActiveCare does not imply this and this does not
        /// imply IsActiveCare.
        /// </summary>
        public bool IsActiveCare2
        {
            get
            {
                return (GetParameter(CommandConstants.ActiveCare2) != null);
            }
        }

        /// <summary>
        /// Returns the entry's IsSpecified flag, and false when no entry exists.
        /// </summary>
        public bool ForceActiveCare
        {
            get
            {
                CommandLine.Parameter item = GetParameter("forceactivecare");

                if (item != null)
                {
                    return item.IsSpecified;
                }
                else
                {
                    // default
                    return false;
                }
            }
        }

        public bool ForceAVDefs
        {
            get
            {
                CommandLine.Parameter item = GetParameter("forceavdefs");

                if (item != null)
                {
                    return item.IsSpecified;
                }
                else
                {
                    // default
                    return false;
                }
            }
        }

        /// <summary>
        /// Not among the switches added in the constructor, so the result rests on what
        /// GetParameter returns for that name.
        /// </summary>
        public bool ForceAVRestartDialog
        {
            get
            {
                CommandLine.Parameter item = GetParameter("forceavrestartdialog");

                if (item != null)
                {
                    return item.IsSpecified;
                }
                else
                {
                    // default
                    return false;
                }
            }
        }
        public bool IsEntitlementInfo
        {
            get
            {
                return (GetParameter(CommandConstants.EntitlementInfo) != null);
            }
        }

        public bool IsAnalyze
        {
            get
            {
                return (GetParameter(CommandConstants.Analyze) != null);
            }
        }

        public bool IsRepair
        {
            get
            {
                return (GetParameter(CommandConstants.Repair) != null);
            }
        }


        /// <summary>
        /// Unlike the output-path properties, this returns null rather than an empty string when no
        /// entry exists, and does not check IsSpecified.
        /// </summary>
        public string Profile
        {
            get
            {
                CommandLine.Parameter item = GetParameter("profile");
                return item?.Value;
            }
        }

        /// <summary>
        /// True when the command line has a debuglog entry or the DebugLog registry value parses to
        /// a number above zero; the registry is read and a trace line written on every access.
        /// </summary>
        public bool IsDebugLog
        {
            get
            {
                bool bRet = (GetParameter(CommandConstants.DebugLog) != null);

                var key = @"Software\" + TalneniaFolderPaths.CompanyNameFolder;
                int val = 0;
                try
                {
                    // The 64-bit registry view is opened explicitly, so a 32-bit process reads the
                    // same key as a 64-bit one rather than the redirected one.
                    using (var rkLM = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                    using (var rk = rkLM.OpenSubKey(key, false))
                    {
                        // A missing key leaves rk null, so v is null. TryParse then fails and sets
                        // val to 0, giving false unless the switch was passed. For example, "1"
                        // gives true, while "0" or "yes" give false.
                        var v = rk?.GetValue(@"DebugLog")?.ToString();
                        int.TryParse(v, out val);
                    }
                }
                catch
                {
                }

                System.Diagnostics.Trace.WriteLine($"DebugLog is on: {val}");

                // The command-line check is made before the registry read but both always run;
                // there is no short-circuit.
                return bRet || val > 0;
            }
        }

        public bool IsAutomation
        {
            get
            {
                return (GetParameter(CommandConstants.Automation) != null);
            }
        }

        /// <summary>
        /// Returns the value given after the analyze verb, or an empty string when the verb is
        /// absent or not specified; the next three properties follow the same rule for their own
        /// names.
        /// </summary>
        public string OutputFileAnalyze
        {
            get
            {
                CommandLine.Parameter item = GetParameter(CommandConstants.Analyze);

                if (item != null && item.IsSpecified)
                {
                    return item.Value;
                }
                else
                {
                    // default
                    return "";
                }
            }
        }

        public string OutputFileRepair
        {
            get
            {
                CommandLine.Parameter item = GetParameter(CommandConstants.Repair);

                if (item != null && item.IsSpecified)
                {
                    return item.Value;
                }
                else
                {
                    // default
                    return "";
                }
            }
        }

        public string EntitlementOutputFile
        {
            get
            {
                CommandLine.Parameter item = GetParameter(CommandConstants.EntitlementInfo);

                if (item != null && item.IsSpecified)
                {
                    return item.Value;
                }
                else
                {
                    // default
                    return "";
                }
            }
        }

        /// <summary>
        /// Reads the activecare2 entry, not activecare, so a directory given after the plain
        /// activecare verb is not returned here.
        /// </summary>
        public string ActiveCareOutputDir
        {
            get
            {
                CommandLine.Parameter item = GetParameter(CommandConstants.ActiveCare2);

                if (item != null && item.IsSpecified)
                {
                    return item.Value;
                }
                else
                {
                    // default
                    return "";
                }
            }
        }

        /// <summary>
        /// Like ForceActiveCare, this is the entry's IsSpecified flag, or false when no entry
        /// exists.
        /// </summary>
        public bool IsUninstalling
        {
            get
            {
                CommandLine.Parameter item = GetParameter("uninstall");

                if (item != null)
                {
                    return item.IsSpecified;
                }
                else
                {
                    // default
                    return false;
                }
            }
        }

        public string RegActivationEmail
        {
            get
            {
                CommandLine.Parameter item = GetParameter("activationemail");

                if (item != null && item.IsSpecified)
                {
                    return item.Value;
                }
                else
                {
                    // default
                    return "";
                }
            }
        }

        public string RegActivationKey
        {
            get
            {
                CommandLine.Parameter item = GetParameter("activationkey");

                if (item != null && item.IsSpecified)
                {
                    return item.Value;
                }
                else
                {
                    // default
                    return "";
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// These are key names for entitlement fields; Ent_Renew and Ent_InApp differ from their field
    /// names, so use the constant rather than writing the text by hand.
    /// </summary>
    public static class EntConst
    {
        public static readonly string Ent_ProductId = "ProductId";
        public static readonly string Ent_ECommId = "ECommId";
        public static readonly string Ent_BrandId = "BrandId";
        public static readonly string Ent_SerialNumber = "SerialNumber";
        public static readonly string Ent_Email = "Email";
        public static readonly string Ent_Name = "Name";
        public static readonly string Ent_ExpDate = "ExpDate";
        public static readonly string Ent_Renew = "AutoRenew";
        public static readonly string Ent_InApp = "InAppRenewable";
        public static readonly string Ent_Language = "Language";
        public static readonly string Ent_Locale = "Locale";
    }

    /// <summary>
    /// These are process exit codes; 0 is the normal result and each other value names one failure
    /// or follow-up case.
    /// </summary>
    public static class ExitCode
    {
        public static int Normal = 0;
        public static int Error = 1;
        public static int LicenseFailure = 2;
        public static int ServiceExpired = 3;
        public static int OfflineTrialExpired = 4;
        public static int RestartRequired = 5;
    }

    public static class ApplicationConstants
    {
        /// <summary>
        /// This is copied from CommonConstants when the class is first initialised, so later
        /// changes to the source field are not seen here.
        /// </summary>
        public static string EntitlementServiceHost = CommonConstants.ForwardingEntitlementServiceHost;
        public static readonly string APWindowPosition = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StuckRects2";

        /// <summary>
        /// These lowercased strings hold the same GUIDs as the uppercase ProductId constants below,
        /// so compare lowercase text against them. NU_ApplicationId holds the SMSTDProductId value
        /// as a Guid.
        /// </summary>
        public static readonly string SMUD_ApplicationId = "A50DE83F-EFEC-48D0-B4DC-3E98620FC509".ToLower();
        public static readonly string SMX_ApplicationId = "88A8C50E-B46F-4067-B6D0-771DC3CCD0BE".ToLower();
        public static readonly string PG_ApplicationId = "1E38E75F-AC2C-4B27-ADA5-C0EA08862383".ToLower();
        public static readonly string MK_ApplicationId = "A852BE1C-512F-49B9-A420-541AA6FB2FEB".ToLower();
        public static readonly string BP_ApplicationId = "EED7C0B1-1E12-4709-AB58-2551B1243F42".ToLower();
        public static readonly string SS_ApplicationId = "882362E0-C71A-411B-B16F-46D1B66E1890".ToLower();
        public static readonly string SR_ApplicationId = "82BE6A80-BFDC-4AF6-BEA4-5A7EA8B7784F".ToLower();
        public static readonly string DS_ApplicationId = "D8CA18B1-497E-4625-BCB2-4BFE856A9B32".ToLower();
        public static Guid NU_ApplicationId = new Guid("5488CB36-BE62-4606-B07B-2EE938868BD1");

        public const string SMUDProductId = "A50DE83F-EFEC-48D0-B4DC-3E98620FC509";
        public const string SMSTDProductId = "5488CB36-BE62-4606-B07B-2EE938868BD1";
        public const string SMPROProductId = "88A8C50E-B46F-4067-B6D0-771DC3CCD0BE";
        public const string SMFreeProductId = "3ABD7AE4-8887-4599-86DF-F9077508A5A4";
        public const string SMUltimatePoductId = "2BF70007-7219-459C-B4BC-BD61FA43FE8A";
        public const string SMBusinessPoductId = "6C18E3B4-563E-487A-BB11-5B080F94838F";
        public const string PGProductId = "1E38E75F-AC2C-4B27-ADA5-C0EA08862383";
        public const string MKProductId = "A852BE1C-512F-49B9-A420-541AA6FB2FEB";
        public const string BPProductId = "EED7C0B1-1E12-4709-AB58-2551B1243F42";
        public const string SSProductId = "882362E0-C71A-411B-B16F-46D1B66E1890";
        public const string SRProductId = "82BE6A80-BFDC-4AF6-BEA4-5A7EA8B7784F";
        public const string DSProductId = "D8CA18B1-497E-4625-BCB2-4BFE856A9B32";
        public const string SCUProductId = "918D30D3-AD9B-43A8-9EF7-463075DC93CD";
        public const string SCUInstallerGUID = "{78B3977C-FE07-4D6C-8ECB-614482F24494}";
        public const string SMUDProductName = "System Mechanic Ultimate Defense";
        public const string SMPROProductName = "System Mechanic Professional";
        public const string SMSTDProductName = "System Mechanic";
        public const string SMFreeProductName = "System Mechanic Free";
        public const string PGProductName = "Privacy Guardian";
        public const string MKProductName = "Malware Killer";
        public const string BPProductName = "Bye Pass";
        public const string SSProductName = "System Shield";
        public const string SRProductName = "Search and Recover";
        public const string DSProductName = "Drive Scrubber";
        public const string SCUProductName = "System Checkup";

        public const string talneniaUpdaterRegKey = @"Software\talnenia\talnenia Updater";

        public static string talneniaECommId = "4019";
        public static string talneniaRetailECommId = "4015";

        public static string ECommIdAolUS = "9990";
        public static string ECommIdAolUK = "9991";
        public static string ECommIdAolDE = "9992";

        public static string ECommIdYahooUS = "9995";
        public static string ECommIdYahooUK = "9996";

        /// <summary>
        /// Reading this field initialises TalneniaFolderPaths, which runs its static constructor and
        /// sets the process environment variables as a side effect.
        /// </summary>
        public static string AppRegistryRootPath = @"Software\" + TalneniaFolderPaths.CompanyNameFolder;
        /// <summary>
        /// This root is a literal, unlike AppRegistryRootPath, so it does not come from
        /// CompanyNameFolder.
        /// </summary>
        public static string SCUAppRegistryRootPath = @"Software\talnenia attractive";
        /// <summary>
        /// Built from CompanyNameFolder, so reading it also runs the TalneniaFolderPaths
        /// initialisation described above.
        /// </summary>
        public static string EntitlementRootPath = @"Software\" + TalneniaFolderPaths.CompanyNameFolder + @"\Entitlement\WSE";

        /// <summary>
        /// The two bytes are decoded with the UTF-16 encoding, reached through
        /// ASCIIEncoding.Unicode, into a char array that can be passed to string.Split. The two
        /// arrays differ only in their first byte.
        /// </summary>
        public static char[] EventMessagesDelimiter = ASCIIEncoding.Unicode.GetString(new byte[] { 28, 0 }).ToCharArray();
        public static char[] EventMessageDelimiter = ASCIIEncoding.Unicode.GetString(new byte[] { 29, 0 }).ToCharArray();
    }

    public static class TalneniaFolderPaths
    {
        /// <summary>
        /// Static fields are initialised in declaration order, so this must stay above the paths
        /// built from it; if it moved below them, Path.Combine would receive null and type
        /// initialisation would fail.
        /// </summary>
        public static string CompanyNameFolder = "talnenia";

        public static string CompanyNameProduct = CommonConstants.SystemMechanicTitle;
        /// <summary>
        /// Everything below down to WebView2CachePath is a subfolder of this shared
        /// application-data folder. The static constructor also writes this path into an
        /// environment variable.
        /// </summary>
        public static string AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyNameFolder);
        public static string UpdaterFolder = Path.Combine(AppDataFolder, "Updater");
        public static string LogsFolder = Path.Combine(AppDataFolder, "Logs");
        public static string AIFolder = Path.Combine(AppDataFolder, "ApplicationInsights");
        public static string AppDataProductFolder = Path.Combine(AppDataFolder, CommonConstants.ApplicationName);
        public static string SDKFolderPath = Path.Combine(AppDataFolder, "SDK");
        public static string WebView2CachePath = Path.Combine(AppDataFolder, @"WebView2\Cache");

        public static string DSLinuxISOFile = Path.Combine(SDKFolderPath, "Linux", "drivesc.iso");

        /// <summary>
        /// Taken from the running process's main module, so it names the host executable rather
        /// than the assembly holding this class.
        /// </summary>
        public static string ExecutableFullName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
        public static string AppLocation = Path.GetDirectoryName(ExecutableFullName);

        /// <summary>
        /// Unlike the fields, this path is rebuilt on every read.
        /// </summary>
        public static string ActiveCoreLocation
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), CompanyNameFolder, @"ActiveCore");
            }
        }

        public static string SystemMechanicExecutableName = CommonConstants.ApplicationExeName;
        public static string PrivacyGuardianExecutableName = "talneniaPrivacyGuardian.exe";
        public static string ActiveCommExecutableName = "ActiveCare.exe";
        /// <summary>
        /// This holds the same file name as ActiveCommExecutableName.
        /// </summary>
        public static string ActiveSyncExecutableName = "ActiveCare.exe";
        public static string PortScannerExecutableName = "talneniaPortScanner.exe";
        public static string SmartScannerExecutableName = "talneniaSmartScanner.exe";

        // System Mechanic log temp file
        public static string TempLogFolderPath = Path.Combine(Path.GetTempPath(), CompanyNameFolder);
        /// <summary>
        /// Everything from here down sits under the user's temp folder, not under AppDataFolder.
        /// </summary>
        public static string BackupFolderPath = Path.Combine(TempLogFolderPath, "settings_backup");
        public static string LegacySettingsFile = Path.Combine(BackupFolderPath, "SM_settings.xml");
        public static string InstallLogFile = Path.Combine(TempLogFolderPath, "SMInstall.log");
        public static string FileWatcherFileName = "SM_Flags.xml";
        public static string FileWatcherFile = Path.Combine(TempLogFolderPath, FileWatcherFileName);


        /// <summary>
        /// Runs after all field initialisers above, so AppDataFolder is already set when it is
        /// used. Each variable is written only when absent, so a value inherited from a parent
        /// process is kept.
        /// </summary>
        static TalneniaFolderPaths()
        {
            if (Environment.GetEnvironmentVariable(CommonConstants.ProgramFileEnvFolder) == null)
            {
                // Stores the executable name without its extension, so a process started from
                // C:\Apps\Tool.exe sets "Tool".
                Environment.SetEnvironmentVariable(CommonConstants.ProgramFileEnvFolder, Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName));
            }

            if (Environment.GetEnvironmentVariable(CommonConstants.ProgramDataEnvFolder) == null)
            {
                Environment.SetEnvironmentVariable(CommonConstants.ProgramDataEnvFolder, AppDataFolder);
            }
        }
    }
}
