/*
 * Holds application-wide names, product ids, message ids, registry names and task names as static
 * fields, several of them copied from ApplicationConstants, MessagesIds and CommandConstants when
 * this class is initialized. They are mutable statics rather than constants, so a value assigned
 * at run time changes what every reader sees. ForwardingEntitlementServiceHost reads the
 * environment only once, on first use of the class, so changing the variable later has no effect
 * in the same process.
 */
using System;

namespace talnenia.Common
{
    public static class CommonConstants
    {
        public static string CompanyName = "talnenia";
        public static string ApplicationName = "SystemMechanic";
        public static string ApplicationExeName = "SystemMechanic.exe";
        /// <summary>
        /// Copied from ApplicationConstants during type initialization, so reassigning the field
        /// there later is not reflected here; the same holds for the product ids below.
        /// </summary>
        public static string SystemMechanicTitle = ApplicationConstants.SMSTDProductName;
        public static string SystemMechanicAcronym = "SM";
        public static string SystemCheckupAcronym = "SCU";

        /// <summary>
        /// The toaster service's base address. The TALNENIA_SERVICE_HOST environment variable points
        /// it elsewhere, for example at a service on 127.0.0.1.
        /// </summary>
        public static string ForwardingEntitlementServiceHost = Environment.GetEnvironmentVariable("TALNENIA_SERVICE_HOST") ?? "https://services.talnenia.com";

        public static string ProgramFileEnvFolder = "TALNENIA_PROGRAMFILE";
        public static string ProgramDataEnvFolder = "TALNENIA_PROGRAMDATA";

        public static string ProductIdSystemMechanic = ApplicationConstants.SMSTDProductId;
        public static string ProductIdSystemMechanicPro = ApplicationConstants.SMPROProductId;
        public static string ProductIdSystemMechanicFree = ApplicationConstants.SMFreeProductId;
        public static string ProductIdSMUD = ApplicationConstants.SMUDProductId;
        public static string ProductIdSystemCheckup = ApplicationConstants.SCUProductId;

        /// <summary>
        /// The scan event id that LastAnalyzeRun logs for each product, as text.
        /// </summary>
        public static string SMLastScanTriggerDays = ((int)MessagesIds.SM_SCAN_REQUIRED).ToString();
        public static string SMPLastScanTriggerDays = ((int)MessagesIds.SMP_LAST_SCANNED).ToString();
        public static string SMUDLastScanTriggerDays = ((int)MessagesIds.SMP_LAST_SCANNED).ToString();
        public static string SCULastScanTriggerDays = ((int)MessagesIds.SCU_LAST_SCANNED).ToString();
        public static string SMFreeLastScanTriggerDays = ((int)MessagesIds.SM_FREE_SCAN_REQUIRED).ToString();

        /// <summary>
        /// The licence-expired message ids that CheckThread logs for each product.
        /// </summary>
        public static int SysCheckLicenseExpiredEventId = (int)MessagesIds.SM_LICENSE_EXPIRED;
        public static int SysMechProLicenseExpiredEventId = (int)MessagesIds.SMP_LICENSE_EXPIRED;
        public static int SMUDAppLicenseExpiredEventId = (int)MessagesIds.SMUD_LICENSE_EXPIRED;

        public static int SystemCheckHIntId = 1;
        public static int SystemMechProHIntId = 2;
        public static int SMUDAppUpdHIntId = 3;

        public static string EventsTriggered = "EventsTriggered";
        public static string DelimiterSingleColon = ":";
        /// <summary>
        /// The trailing colon and space belong to the text itself, so a value appended to it needs
        /// no separator of its own.
        /// </summary>
        public static string CurrentInstalledProductRegistryKey = "CurrentInstalledProduct: ";
        public static string ToastEvents = "ToastEvents";
        /// <summary>
        /// Begins and ends with a backslash, so a task name can be appended directly to form a
        /// scheduler path such as \talnenia\SmartActiveCare.
        /// </summary>
        public static string TaskRoot = @"\talnenia\";
    }

    public static class SmartUpdaterConstants
    {
        /// <summary>
        /// Wraps the SMUD product id in braces to form the uninstall key name; InstallerTests opens
        /// SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ followed by this value.
        /// </summary>
        public static string SMUninstallGUID = "{" + ApplicationConstants.SMUDProductId + "}";
        /// <summary>
        /// Used as is, with no braces added, unlike the SM value above.
        /// </summary>
        public static string SCUUninstallGUID = ApplicationConstants.SCUInstallerGUID;
    }

    public static class TaskSchedulerConstants
    {
        public static string SmartScanTaskName = "SmartActiveCare";
        /// <summary>
        /// The exec action's argument is the ActiveCare2 command with a single leading dash.
        /// </summary>
        public static string ActiveCareActionExecArgs = "-" + CommandConstants.ActiveCare2;
    }
}
