/*
 * Defines activation, licensing, category, entitlement, install and trial-reminder enums plus
 * parameterless notification delegates. Several enums start at 1, so their default value 0 names
 * no member.
 */
namespace talnenia.Controller
{
    public enum ActivationResult
    {
        Success = 0,
        Cancelled = 1,
        Failed = 2
    }

    public enum ActivationType
    {
        Trial = 1,
        Service = 2,
        /// <summary>
        /// Takes 3 implicitly, following Service = 2.
        /// </summary>
        Freemium
    }

    public delegate void ActiveProductChangedDelegate();


    public enum CategoryState
    {
        NotActive = 0,
        Active,
        Activate,
        Reactivate,
        Upgrade,
        ActivateTrial
    }

    public enum CategoryType
    {
        /// <summary>
        /// The following members count up from 132: Privacy is 133 through SMFree at 137.
        /// </summary>
        Performance = 132,
        Privacy,
        Antivirus,
        Passwords,
        SCU,
        SMFree
    }

    public enum EntitlementState
    {
        Unlicensed = 0,
        Free,
        Paid
    }

    public delegate void EntitlementUpdatedDelegate();

    public enum InstallResult
    {
        Success = 0,
        AlreadyInstalled,
        Cancelled,
        Failure
    }

    public enum InstallType
    {
        Install = 1,
        Update,
        Uninstall
    }

    public enum LicenseState
    {
        Active = 1,
        Expired,
        NoKey,
        Trial,
        ExpiredTrial,
        Freemium
    }

    public delegate void ProductActivatedDelegate();


    public enum SmartActiveCareTypes
    {
        Linear = 0,
        MaximumEntropyMulticlassClassification
    }

    public enum TrialReminderState
    {
        Off = 0,
        Orange = 1,
        /// <summary>
        /// Red and Expired follow Orange as 2 and 3.
        /// </summary>
        Red,
        Expired
    }
}
