/*
 * Defines enums and one delegate shared across the product: event and message identifiers, message
 * sources, optimization profiles, system health states, tool ids and browser codes. Members
 * without an explicit value take the previous value plus one, so in enums that rely on this,
 * inserting a member shifts every later value.
 */
namespace talnenia.Common
{
    /// <summary>
    /// Starts at 1, so TestEvent2 and TestEvent3 are 2 and 3, and the default value 0 matches no
    /// member.
    /// </summary>
    public enum EventID
    {
        TestEvent1 = 1,
        TestEvent2,
        TestEvent3
    }

    /// <summary>
    /// Shares its name with talnenia.Controller.InstallType, so a file importing both namespaces,
    /// like CommonEnums.cs, must qualify it to avoid an ambiguity error.
    /// </summary>
    public enum InstallType
    {
        InstallSilently = 1,
        InstallWithUI
    }

    public enum InstalledProduct
    {
        SystemMechanic,
        SystemCheckup
    }

    /// <summary>
    /// Identifiers form numeric blocks by prefix (SS_ from 10, SG_ from 100, GVR_ from 401, SM_
    /// from 1000, SMP_ from 1201, and so on) with gaps inside blocks; every member is explicitly
    /// valued, so declaration order does not affect the numbers.
    /// </summary>
    public enum MessagesIds
    {
        SS_BITSJOB_SUSPENDED = 10,
        SS_BITSJOB_FAILED = 11,
        SS_INIT_FAILED = 12,
        SS_NEW_DEFS_AVAILABLE = 13,
        SS_FAILED_TO_CONNECT = 14,
        SS_START_DOWNLOAD = 15,
        SS_FINISH_DOWNLOAD = 16,
        SS_FAILED_CREATEJOB = 17,
        SS_INVALID_DATFILE = 18,
        SS_INSTALL_DATFILE = 19,
        SS_FAILED_INSTALL_DATFILE = 20,

        SG_ALERTER_FAILED = 100,
        SG_FAILED = 101,

        GVR_RESTRAINT_BEGIN = 401,
        GVR_RESTRAINT_END = 402,
        GVR_FEATURE_TOGGLE_ENABLED = 403,
        GVR_IDLEDOWN_BEGIN = 404,
        GVR_IDLEDOWN_END = 405,
        GVR_ENERGYBOOSTER_ENTER_PROFILE = 406,
        GVR_ENERGYBOOSTER_LEAVE_PROFILE = 407,
        GVR_RESTRAINT_MISSED = 408,
        GVR_RAMJET_MISSED = 409,

        SM_STARTED = 1000,
        SM_EXITED = 1001,
        SM_REPAIR = 1002,
        SM_ANALYZE = 1003,
        AC_REPAIR = 1004,
        SM_IOLOVPN_NOT_INSTALLED = 1005,
        SM_IOLOVPN_INSTALLED = 1006,
        SM_AV_NOT_INSTALLED = 1101,
        SM_AV_INSTALLED = 1102,
        SM_SCAN_REQUIRED = 1103,
        SM_LICENSE_EXPIRING = 1105,
        /// <summary>
        /// Declared between 1105 and 1106 but valued 1110, so declaration order and numeric order
        /// differ here.
        /// </summary>
        SM_LICENSE_EXPIRED = 1110,
        SM_PG_NOT_ACTIVE = 1106,
        SM_GETMYDRIVERS_NOT_INSTALLED = 1107,
        SM_GETMYDRIVERS_INSTALLED = 1108,
        SM_BP_STORED_PASSWORDS = 1109,

        SMP_BP_STORED_PASSWORDS = 1201,
        SMP_PG_NOT_ACTIVE = 1203,
        SMP_LICENSE_EXPIRING = 1205,
        SMP_GETMYDRIVERS_NOT_INSTALLED = 1206,
        SMP_GETMYDRIVERS_INSTALLED = 1207,
        SMP_NETBOOSTERCHECK = 1208,
        SMP_LAST_SCANNED = 1209,
        SMP_LICENSE_EXPIRED = 1210,

        SMUD_OPEN_PORTS = 1301,
        SMUD_NO_OPEN_PORTS = 1302,
        SMUD_GETMYDRIVERS_NOT_INSTALLED = 1303,
        SMUD_GETMYDRIVERS_INSTALLED = 1304,
        SMUD_BP_IMPORT_PASSWORDS = 1305,
        SMUD_ANALYZE = 1307,
        SMUD_LAST_SCANNED = 1309,
        SMUD_LICENSE_EXPIRING = 1311,
        SMUD_LICENSE_EXPIRED = 1312,

        PG_FP_START = 2000,
        PG_FP_STOP = 2001,
        PG_FP_DETECT = 2002,

        SR_STARTED = 3000,
        SR_EXITED = 3001,
        SR_ANALYZE = 3002,
        SR_REPAIR = 3003,

        DS_STARTED = 4000,
        DS_EXITED = 4001,
        DS_CREATED_USB = 4002,

        MK_STARTED = 5000,
        MK_EXITED = 5001,
        MK_ANALYZE = 5002,
        MK_QUARANTINE = 5003,
        MK_DELETE = 5004,

        SCU_START = 6000,
        SCU_EXIT = 6001,
        SCU_INFO1 = 6002,
        SCU_INFO2 = 6003,
        SCU_INFO3 = 6004,
        SCU_INFO4 = 6005,
        SCU_LAST_CHECK_PC = 6006,
        SCU_LAST_SCANNED = 6007,
        SCU_INTERNETJUNK_FILES = 6008,
        SCU_AVAILABLE_MEMORY = 6009,

        INSTALLER_STARTED = 7000,
        INSTALLER_FINISHED = 7001,
        INSTALLER_EXITED = 7002,

        TOASTER_SHOW = 8000,
        TOASTER_EXIT = 8001,
        TOASTER_CLICKED = 8002,
        TOASTER_DISPLAY_ERROR = 8003,
        INFO_E1 = 9000,
        RT_INTERNET_JUNKFILES = 9001,
        RT_WINDOWS_JUNKFILES = 9002,
        RT_AVAILABLE_MEMORY = 9003,
        SYSEVENT_LOW_MEMORY = 9004,
        SYSEVENT_NETWORK_EVENT = 9005,
        SYSEVENT_JOIN_NETWORK_EVENT = 9006,
        SMART_GMD_UPDATES_AVAILABLE = 9500,
        DARK_WEB_BREACH_FOUND = 9600,
        SM_FREE_SCAN_REQUIRED = 9601,
        SM_FREE_EXIT_UPGRADE = 9602,
        SM_UNSECURE_NETWORK_CONNECT = 9603,

        /// <summary>
        /// Valued 2013, inside the numeric range of the PG_ block rather than beside its 96xx
        /// neighbours.
        /// </summary>
        SM_LOW_DISKSPACE = 2013,
        HIGH_CPU_USAGE = 9604,
        HIGH_APPLICATION_CPU_USAGE = 9605,
        FREED_CPU_USAGE = 9606,
        FREED_MORE_CPU_USAGE = 9607,
        CPU_STRESSOR_DETECTED = 9608,
        CPU_STRESSOR_BLOCKED = 9609,
        CPU_STRESSOR_QUERIED = 9610,
        CPU_STRESSOR_EXITED = 9611,
        SMF_SCAN_RESULTS = 9612,
        CPU_BENCHMARK_RESULTS = 9613,
        AP_PERIODICREPORT_CREATED = 9614,
        SAFEWEB_EXT_UPSELL = 9615,
        ACTIVATE_SMART_ACTIVECARE = 9616,
        /// <summary>
        /// A member appended after this one without an initializer would get 9618.
        /// </summary>
        DRIVERS_OUTDATED = 9617
    };

    /// <summary>
    /// No explicit values: enSystemMechanic is 0 and esSmartScan is 10, so reordering or inserting
    /// members changes the numbers.
    /// </summary>
    public enum MessagesSource
    {
        enSystemMechanic,
        esSystemShield,
        esSearchRecover,
        esDriveScrubber,
        esInstaller,
        esPrivacyGuardian,
        esSCU,
        esByePass,
        esMessageToaster,
        esProductsGeneral,
        esSmartScan
    };

    /// <summary>
    /// After recommended = 1 the rest count up by one, from recommended_tcp at 2 to activecare at
    /// 13.
    /// </summary>
    public enum ProfileEnum
    {
        unknown = 0,
        recommended = 1,
        recommended_tcp,
        original_tcp,
        default_tcp,
        recommended_dns,
        premium_account,
        all_drives,
        system_drive,
        deep,
        wizard,
        datadefrag,
        diskdefrag,
        activecare
    };

    public enum SortDirection
    {
        Ascending,
        Descending
    }

    public delegate void StatusEventHandler(string status, int progress);


    /// <summary>
    /// Implicitly numbered from Trial = 0 to Good = 6, so Critical, Low, Fair and Good rise in that
    /// numeric order.
    /// </summary>
    public enum SystemStates
    {
        Trial,
        Unavailable,
        Unknown,
        Critical,
        Low,
        Fair,
        Good
    }

    public enum ToasterType { InProduct, Popup };

    /// <summary>
    /// Explicit ids 541 to 543, numbered independently of the other enums here.
    /// </summary>
    public enum ToolEnumExtension
    {
        AVMissingToolId = 541,
        AVDefsToolId = 542,
        AVUninstallToolId = 543
    };

    /// <summary>
    /// Numbering differs from BrowserApplication in CommonEnums.cs (Chrome is 2 here but 3 there,
    /// Edge 5 here but 6 there), so converting between them needs a name-by-name mapping rather
    /// than a cast.
    /// </summary>
    public enum WebBrowsers
    {
        Unknown = 0,
        FireFox = 1,
        Chrome = 2,
        Safari = 3,
        Opera = 4,
        MicrosoftEdge = 5,
        IExplore = 6,
        /// <summary>
        /// Values are sequential, not powers of two, so AllBrowsers is a distinct member rather
        /// than a combination of the others.
        /// </summary>
        AllBrowsers = 7
    };
}
