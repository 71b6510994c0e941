using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Dynamic;
using talnenia.EntitlementDefinitions.EventsToasters;
using talnenia.Controller;
using talnenia.Common;
using Newtonsoft.Json;
using System.Threading;
using talnenia.EntitlementDefinitions;
using Microsoft.Practices.Prism.Logging;

namespace SMCommon.EventToasters
{
    /// <summary>
    /// class EToasterProcessor.
    /// This class implements singleton for tracking the EToasters, determing validity of toasters to display, persisting and retriving toaster history, confirming if toaster conditions are met and whether the toaster should be displayed
    /// </summary>
    public class EToasterProcessor
    {

        /// <summary>
        /// This property is a list of definitions we retrieve from the license server. Contains eventid, conditions, etc. to show the toaster
        /// </summary>
        public List<EToastersEvent> ToasterList { get; set; }

        /// <summary>
        /// 	<para>
        /// 		Cancellation source and token.
        /// 	</para>
        /// </summary>
        private static CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        private static CancellationToken ct = cancelTokenSource.Token;


        /// <summary>
        /// 	<para>
        /// 		Lock object for saving the display queue.
        /// 	</para>
        /// </summary>
        private static object critEventToasterDisplayQueue = new object();

        /// <summary>
        /// 	<para>
        /// 		Lock object for the display queue items.
        /// 	</para>
        /// </summary>
        private static object critEventToasterTimeQueue = new object();

        /// <summary>
        /// 	<para>
        /// 		The toaster display history records.
        /// 	</para>
        /// </summary>
        private List<EToastersHistoryRecord> EBTRecords = new List<EToastersHistoryRecord>();

        /// <summary>
        /// Private Variable
        /// int minimumToasterInterval
        /// </summary>
        private int minimumToasterInterval = 0;

        /// <summary>
        /// Private Variable
        /// true once the first toaster of the current series has been scheduled
        /// </summary>
        private bool localToastInSeries;

        /// <summary>
        /// ////singleton - Instance for the singleton
        /// </summary>
        private static EToasterProcessor instance = null;
        
        /// <summary>
        /// Private Variable
        /// int curEventIndex to track the current event id being looked up
        /// </summary>
        private int curEventIndex = 0;

        /// <summary>
        /// Private Variable
        /// Minimum Toaster Group interval
        /// </summary>
        private int toasterGroupInterval = 24;

        /// <summary>
        /// Private Variable
        /// temporary var for holding license subscription json
        /// </summary>
        private string sTempToastersLic = "";

        /// <summary>
        /// Private Variable
        /// event that will handle slleping threads and wake up when something is complete
        /// </summary>
        ManualResetEvent allDone = new ManualResetEvent(false);

        /// <summary>
        /// Private Variable
        /// Application folder location
        /// </summary>
        private string appLocation = string.Empty;

        /// <summary>
        /// Private Variable
        /// holds the info for the items to display for exceptions of timing.
        /// </summary>
        private List<EBTDisplayObject> eBTQueueItems = new List<EBTDisplayObject>();

        /// <summary>
        /// Private Variable
        /// String Constants
        /// </summary>
        string cSM_LAST_SCAN_TRIGGER_DAYS = CommonConstants.SMLastScanTriggerDays;

        /// <summary>
        /// Private Variable
        /// String Constants
        /// </summary>
        string cSMP_LAST_SCAN_TRIGGER_DAYS = CommonConstants.SMPLastScanTriggerDays;

        /// <summary>
        /// Private Variable
        /// String Constants
        /// </summary>
        string cSMUD_LAST_SCAN_TRIGGER_DAYS = CommonConstants.SMUDLastScanTriggerDays;

        /// <summary>
        /// Private Variable
        /// String Constants
        /// </summary>
        string cSCU_LAST_SCAN_TRIGGER_DAYS = CommonConstants.SCULastScanTriggerDays;

        /// <summary>
        /// Private Variable
        /// String Constants
        /// </summary>
        string cSM_FREE_LAST_SCAN_TRIGGER_DAYS = CommonConstants.SMFreeLastScanTriggerDays;

        /// <summary>
        /// The date and time the toaster was last displayed
        /// </summary>
        private DateTime LastToasterDT;

        /// <summary>
        /// The installed product
        /// </summary>
        private InstalledProduct InstalledProductToUse;

        /// <summary>
        /// Private Variable
        /// Product ID [Old SU Id]
        /// </summary>
        private string ProductUninstallGUID = "";

        /// <summary>
        /// Private Variable
        /// Product Version
        /// </summary>
        private string gCurrentInstalledToolVersion = "";

        /// <summary>
        /// Class constructor
        /// </summary>
        private EToasterProcessor()
        {

            // check for app installation event , fires only once
            allEventsCheck();

            ToasterList = new List<EToastersEvent>();
            EBTRecords = new List<EToastersHistoryRecord>();
        }

        /// <summary>
        /// Public Singleton
        /// </summary>
        public static EToasterProcessor Instance
        {
            get
            {
                // Created on first access. The constructor then runs allEventsCheck, so the first
                // access can write an event log entry.
                if (instance == null)
                {
                    instance = new EToasterProcessor();
                }
                return instance;
            }

        }

        /// <summary>
        /// Property MinimumToasterInterval
        /// Minimum interval in minutes between two displayed toasters
        /// </summary>
        public int MinimumToasterInterval
        {
            get { return minimumToasterInterval; }
            set { minimumToasterInterval = value; }
        }

        /// <summary>
        /// Property ToasterGroupInterval
        /// time interval for dispatching the group of toasters events in one call
        /// </summary>
        public int ToasterGroupInterval
        {
            get { return toasterGroupInterval; }
            set { toasterGroupInterval = value; }
        }

        /// <summary>
        /// Property where m_iLastScanDaysCheck
        /// used for last smart service scan( older than days)
        /// </summary>
        public int LastScanDaysCheck
        {
            get { return m_iLastScanDaysCheck; }
            set { m_iLastScanDaysCheck = value; }
        }

        /// <summary>
        /// Private Variable
        /// used for last scan (older than days)
        /// </summary>
        int m_iLastScanDaysCheck = 7;

        /// <summary>
        /// Property where m_iLastNBDaysCheck
        /// used for last netbooster service optization (older than days)
        /// </summary>
        public int LastNBDaysCheck
        {
            get { return m_iLastNBDaysCheck; }
            set { m_iLastNBDaysCheck = value; }
        }

        /// <summary>
        /// Private Variable
        /// used for netbooster service optization (older than days)
        /// </summary>
        int m_iLastNBDaysCheck = 30;

        /// <summary>
        /// Method *FullInitialize*
        /// This method loads in toasters information at startup from settings
        /// </summary>
        private void FullInitialize()
        {


            Logging.Log("Inside PrivateFullInitialize", Category.Info, Priority.Low);

            // Cleared first because GetEventsHistoryFromJson leaves EBTRecords unchanged when the
            // setting is empty, which would keep records from an earlier run.
            EBTRecords.Clear();

            GetEventsHistoryFromJson();

            LoadSubscriptionEvents();

            // Fallback order: the value already set, then EventsReportingMinInterval from the
            // entitlement, then 1 minute.
            if (minimumToasterInterval <= 0)
                minimumToasterInterval = EntitlementController.EventsReportingMinInterval;
            if (minimumToasterInterval <= 0)
                minimumToasterInterval = 1;
            // ToasterGroupInterval is in hours and must stay positive. ProcessToasters turns it
            // into the WaitOne timeout: zero makes it return at once and a negative span throws.
            if (toasterGroupInterval <= 0)
                toasterGroupInterval = 24;
            curEventIndex = 0;

            gCurrentInstalledToolVersion = CommonConstants.EventsTriggered;

            // Must run before the executable lookup, because the second location is derived from
            // ProductUninstallGUID.
            GetProductData();

            // Locate the ActiveSync executable.
            appLocation = Path.Combine(SMConstants.AppLocation, TalneniaFolderPaths.ActiveSyncExecutableName);
            if (!File.Exists(appLocation))
            {
                appLocation = Path.Combine(CommonUtil.GetInstalledProductPath("", ProductUninstallGUID), TalneniaFolderPaths.ActiveSyncExecutableName);
            }
            if (!File.Exists(appLocation))
            {
                appLocation = string.Empty;
            }

            // Load the display queue saved last time
            LoadEBTList();

            // Read the last Toaster datetime
            LastToasterDT = CommonUtil.ReadLastToasterDisplayDateTime();

        }

        /// <summary>
        /// Method *GetProductData*
        /// Determines the installed product and its uninstall id.
        /// </summary>
        private void GetProductData()
        {
            // get installation data
            string sSMPUninstallGUID = "";
            string sDisplayName = "";

            // We need to determine which product is installed on the system
            if (CommonUtil.GetSCUProductPropertiesFromRegistry(out sSMPUninstallGUID, out sDisplayName))
            {
                // InstalledProductToUse is only ever set here, and only to SystemCheckup. When the
                // registry lookup fails it keeps its previous value, which on the first call is
                // the enum default.
                InstalledProductToUse = InstalledProduct.SystemCheckup;
            }

            string szProductAcronym = string.Empty;
            // Reset so that a product outside both cases leaves an empty id rather than an earlier
            // one.
            ProductUninstallGUID = "";
            switch (InstalledProductToUse)
            {
                case InstalledProduct.SystemCheckup:
                    ProductUninstallGUID = SmartUpdaterConstants.SCUUninstallGUID;
                    szProductAcronym = CommonConstants.SystemCheckupAcronym;
                    break;
                case InstalledProduct.SystemMechanic:
                    ProductUninstallGUID = SmartUpdaterConstants.SMUninstallGUID;
                    szProductAcronym = CommonConstants.SystemMechanicAcronym;
                    break;
            }

            Logging.Log(CommonConstants.CurrentInstalledProductRegistryKey + szProductAcronym, Category.Info, Priority.Low);
        }

        /// <summary>
        /// Method *allEventsCheck*
        /// This method checks for events to log at startup
        /// </summary>
        private void allEventsCheck()
        {
            // we first see if there are any need to generate events
            string[] messagePart = CommonUtil.CheckAndLogEvents();
            if (messagePart != null)
            {
                // check for not duplicate
                System.Diagnostics.EventLogEntry myEntry = CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.INFO_E1);
                // Duplicate guard: the message is logged again only if it differs from the newest
                // INFO_E1 entry, and only the first message part is compared. With no such
                // entry it is always logged.
                if (myEntry != null)
                {
                    string origMessage = myEntry.Message;

                    string fmessage = messagePart[0].ToString();

                    if (!origMessage.Equals(fmessage))
                    {
                        EventLogger.EventLogEntry(MessagesSource.esProductsGeneral, MessagesIds.INFO_E1, messagePart);
                    }

                }
                else // if no events at all , do not worry about preious message
                {
                    EventLogger.EventLogEntry(MessagesSource.esProductsGeneral, MessagesIds.INFO_E1, messagePart);
                }
            }
        }

        /// <summary>
        /// Method *LoadSubscriptionEvents*
        /// This method loads the toaster event definitions into ToasterList
        /// </summary>
        private void LoadSubscriptionEvents()
        {
            Logging.Log("Inside LoadSubscriptionEvents", Category.Info, Priority.Low);

            // A definition string held in sTempToastersLic takes precedence over the entitlement
            // definitions. When both are empty, ToasterList keeps what it held.
            if (!string.IsNullOrEmpty(sTempToastersLic))
            {
                Logging.Log("Loading license, found license from xml.", Category.Debug, Priority.Low);
                ToasterList = JsonConvert.DeserializeObject<List<EToastersEvent>>(sTempToastersLic);
            }
            else
            {
                Logging.Log("Loading ToasterList as defaults...", Category.Info, Priority.Low);
                if (!string.IsNullOrEmpty(EntitlementController.ToasterEventDefinitions.ToString()))
                {
                    ToasterList = JsonConvert.DeserializeObject<List<EToastersEvent>>(EntitlementController.ToasterEventDefinitions.ToString());
                }
            }

            // Sort uses the default comparer of EToastersEvent, so the type must be comparable or
            // Sort throws InvalidOperationException.
            this.ToasterList.Sort();

            this.ToasterList.ForEach(x => Logging.Log("LoadToasterEventDefinitions Loaded events...ID:" + x.EventId.ToString() + ",OrderId:" + x.OrderId.ToString()
                  + ",BOPeriod:" + x.BlackoutPeriod.ToString()
                  + ",Delayed:" + x.Delayed.ToString()
                  + ",IsEnabled:" + x.IsEnabled.ToString()
                  + ",IsRecursive:" + x.IsRecursive.ToString()
                  + ",RecheckConditionBD:" + x.RecheckConditionBeforeDisplay.ToString()
                , Category.Info, Priority.Low));

        }

        /// <summary>
        /// Method *LoadEBTList*
        /// Loads the EBT list, if any saved from last time.
        /// </summary>
        private void LoadEBTList()
        {
            lock (critEventToasterTimeQueue)
            {
                try
                {
                    List<EBTDisplayObject> eBTListOnDisk = new List<EBTDisplayObject>();
                    string jsonString = talnenia.Common.Settings.AppData.EBTQueueItems;
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        eBTListOnDisk = JsonConvert.DeserializeObject<List<EBTDisplayObject>>(jsonString);
                    }

                    // A null or empty saved list leaves the in-memory queue as it is. A
                    // deserialisation error is only logged, with the same result.
                    if (eBTListOnDisk != null)
                    {
                        if (eBTListOnDisk.Count > 0)
                        {
                            this.eBTQueueItems = eBTListOnDisk;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Logging.Log("Loading EBT Record: " + ex.Message, Category.Info, Priority.Low);
                }
            }
        }

        /// <summary>
        /// Method <para>*GetEventsHistoryFromJson*</para>
        /// This method Gets Toasters Event History from Json
        /// </summary>		
        public void GetEventsHistoryFromJson()
        {

            if (!string.IsNullOrEmpty(talnenia.Common.Settings.ToolData.EBTHistory))
            {
                EBTRecords = JsonConvert.DeserializeObject<List<EToastersHistoryRecord>>(talnenia.Common.Settings.ToolData.EBTHistory);
                Logging.Log("Loading Event toaster history from settings, found saved...", Category.Info, Priority.Low);
            }
            else
            {
                Logging.Log("Loading Event toaster history from settings, none found saved...", Category.Info, Priority.Low);
            }

        }

        /// <summary>
        /// Method <para>*ProcessToasters*</para>
        /// This method collects all information of toaster requirements, executes thread toaster algorithm, sleeps...with time stamp,
        /// if event still not exist, wake up and process, or wakes up when thread is done.
        /// </summary>		
        public void ProcessToasters()
        {

            Logging.Log("Inside ProcessToasters", Category.Info, Priority.Low);

            // collect all the event info and help data
            FullInitialize();
            allDone.Reset();

            // The work runs on a background thread so it does not keep the process alive. This
            // thread blocks until allDone is set or ToasterGroupInterval hours pass (24 by
            // default), whichever comes first. After a timeout the worker may still be running.
            Thread t = new Thread(delegate ()
            {
                ShowProcessingEventToastersThread();
            });
            t.IsBackground = true;
            t.Start();

            // The main thread will wait for the worker thread to finish or for the group interval to pass.
            TimeSpan timespan = new TimeSpan(ToasterGroupInterval, 0, 0);
            allDone.WaitOne(timespan);


            Logging.Log("Exiting Main thread...", Category.Info, Priority.Low);

        }

        /// <summary>
        /// Method <para>*ShowProcessingEventToastersThread*</para>
        /// This method checks the events, processes the display queue and signals completion
        /// </summary>		
        // This method that will be called when the thread is started
        private void ShowProcessingEventToastersThread()
        {
            CheckThread();
            // Runs after CheckThread, so toasters queued in this pass are considered right away.
            ProcessDisplayQueue();

            Logging.Log("Done and returning from ShowProcessingEventToastersThread...Checking power.", Category.Info, Priority.Low);

            allDone.Set();

        }

        /// <summary>
        /// Method <para>*CheckThread*</para>
        /// This method checks which toaster events met their conditions and adds them to the display queue
        /// </summary>		
        private void CheckThread()
        {
            curEventIndex = 0;

            // Toaster definitions and the scan and NetBooster checks run only while the service is
            // active. An expired service takes the branch below instead.
            if (!EntitlementController.IsServiceExpired)
            {
                while (curEventIndex < ToasterList.Count)
                {
                    EToastersEvent curEToaster = ToasterList[curEventIndex];

                    // Rejected definitions skip the one-second pause below. It is only taken after
                    // an event has been checked against the event log.
                    if (!IsValidToasterCondition(curEToaster))
                    {
                        curEventIndex++;
                        continue;
                    }
                    EBTDisplayObject modifiedEBT = this.CreateToasterDisplayObjectFromEventLog(curEToaster);
                    if (modifiedEBT == null)
                    {
                        Logging.Log("ProcessToasters - Generating EBT - EventId: " + curEToaster.EventId.ToString() + " - EBTDTO is empty, rule not applied! Skipping this event.", Category.Info, Priority.Low);
                    }
                    else
                    {
                        this.SetToastersQueue(modifiedEBT);
                        // write to log
                        Logging.Log("ProcessToasters - Generating EBT - EventId: " + curEToaster.EventId.ToString() + " - EBTDTO is NOT empty rule applied..added EBT", Category.Info, Priority.Low);
                    }
                    curEventIndex++;
                    System.Threading.Thread.Sleep(1000);
                }
                // These run after the definition loop and look up their own fixed event ids in
                // ToasterList. SetToastersQueue drops their item if the loop already queued the
                // same event id.
                LastAnalyzeRun();
                LastNetBoosterOpti();
                return;
            }

            // the service is expired, show the license expired toaster at most once every 24 hours
            LastToasterDT = CommonUtil.ReadLastToasterDisplayDateTime();

            // Any toaster display counts, not only the expired-licence one. With the last display
            // at 09:00 yesterday, nothing is shown at 08:00 today (23 hours), and it proceeds at
            // 10:00. A DateTime.MinValue result always passes.
            if (DateTime.Now.AddHours(-24) < LastToasterDT)
            {
                Logging.Log("Service is expired, service expired toaster less than 24 hours ago.Skipping!", Category.Info, Priority.Low);
                return;
            }

            // Expired-licence toasters bypass the queue, the definitions and the blackout rules:
            // the event is logged and the helper is run directly. At most one product id matches,
            // so the helper runs at most once here.
            if (EntitlementController.ActiveProduct.ProductId.Equals(CommonConstants.ProductIdSystemMechanic))
            {
                EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SM_LICENSE_EXPIRED, null);
                EBTDisplayObject curEventTrialLic = new EBTDisplayObject
                {
                    DisplayDateTime = DateTime.Now,
                    Displayed = false,
                    EventId = CommonConstants.SysCheckLicenseExpiredEventId.ToString(),
                    HintId = CommonConstants.SystemCheckHIntId,
                    HistoryRecords = null,
                    OrderId = 0,
                    Priority = 0,
                };
                IsValidEBT(curEventTrialLic);
            }

            if (EntitlementController.ActiveProduct.ProductId.Equals(CommonConstants.ProductIdSystemMechanicPro))
            {
                EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SMP_LICENSE_EXPIRED, null);
                EBTDisplayObject curEventTrialLic = new EBTDisplayObject
                {
                    DisplayDateTime = DateTime.Now,
                    Displayed = false,
                    EventId = CommonConstants.SysMechProLicenseExpiredEventId.ToString(),
                    HintId = CommonConstants.SystemMechProHIntId,
                    HistoryRecords = null,
                    OrderId = 0,
                    Priority = 0,
                };

                IsValidEBT(curEventTrialLic);
            }


            if (EntitlementController.ActiveProduct.ProductId.Equals(CommonConstants.ProductIdSMUD, StringComparison.OrdinalIgnoreCase))
            {
                EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SMUD_LICENSE_EXPIRED, null);
                EBTDisplayObject curEventTrialLic = new EBTDisplayObject
                {
                    DisplayDateTime = DateTime.Now,
                    Displayed = false,
                    EventId = CommonConstants.SMUDAppLicenseExpiredEventId.ToString(),
                    HintId = CommonConstants.SMUDAppUpdHIntId,
                    HistoryRecords = null,
                    OrderId = 0,
                    Priority = 0,
                };

                IsValidEBT(curEventTrialLic);
            }
        }

        /// <summary>
        /// Method <para>*LastAnalyzeRun*</para>
        /// This method checks last analyze date and finds last scan event
        /// </summary>		
        private void LastAnalyzeRun()
        {
            // Maps the active product id to its scan event id; int.Parse throws if the constant is
            // not numeric. For any other product, scanEventId stays 0 and no event log entry is
            // written.
            int scanEventId = 0;
            bool isSystemMechanic = false;
            bool isSystemMechanicPro = false;
            bool isSMUD = false;
            bool isSystemCheckup = false;
            bool isSystemMechanicFree = false;
            bool lastAnalyzeIsNotSet = false;

            if (EntitlementController.ActiveProduct.ProductId.Equals(CommonConstants.ProductIdSystemMechanicPro, StringComparison.OrdinalIgnoreCase))
            {
                scanEventId = int.Parse(cSMP_LAST_SCAN_TRIGGER_DAYS);
                isSystemMechanicPro = true;
            }
            else if (EntitlementController.ActiveProduct.ProductId.Equals(CommonConstants.ProductIdSMUD, StringComparison.OrdinalIgnoreCase))
            {
                scanEventId = int.Parse(cSMUD_LAST_SCAN_TRIGGER_DAYS);
                isSMUD = true;
            }
            else if (EntitlementController.ActiveProduct.ProductId.Equals(CommonConstants.ProductIdSystemMechanic, StringComparison.OrdinalIgnoreCase))
            {
                scanEventId = int.Parse(cSM_LAST_SCAN_TRIGGER_DAYS);
                isSystemMechanic = true;
            }
            else if (EntitlementController.ActiveProduct.ProductId.Equals(CommonConstants.ProductIdSystemCheckup, StringComparison.OrdinalIgnoreCase))
            {
                scanEventId = int.Parse(cSCU_LAST_SCAN_TRIGGER_DAYS);
                isSystemCheckup = true;
            }
            else if (EntitlementController.ActiveProduct.ProductId.Equals(CommonConstants.ProductIdSystemMechanicFree, StringComparison.OrdinalIgnoreCase))
            {
                scanEventId = int.Parse(cSM_FREE_LAST_SCAN_TRIGGER_DAYS);
                m_iLastScanDaysCheck = 2;
                isSystemMechanicFree = true;
            }

            if (isSystemMechanicFree)
            {
                lastAnalyzeIsNotSet = talnenia.Common.Settings.UserData.LastSMFreeAnalyzeRunTime == DateTime.MinValue ? true : false;
            }
            else
            {
                lastAnalyzeIsNotSet = talnenia.Common.Settings.UserData.LastAnalyzeRunTime == DateTime.MinValue ? true : false;
            }

            bool fireMissingScanEvents = false;

            if (lastAnalyzeIsNotSet == false)
            {
                DateTime lastAnalyzeRunTime = isSystemMechanicFree ? talnenia.Common.Settings.UserData.LastSMFreeAnalyzeRunTime : talnenia.Common.Settings.UserData.LastAnalyzeRunTime;
                TimeSpan diff = DateTime.Now - lastAnalyzeRunTime;

                if (isSystemMechanicFree)
                {
                    // The free product is compared in hours: 12 hours after the last analysis is
                    // enough.
                    if (diff.TotalHours >= 12)
                    {
                        fireMissingScanEvents = true;
                    }
                }
                else
                {
                    // TimeSpan.Days counts whole days and truncates. With a limit of 7, 6 days 23
                    // hours gives 6 and does not fire; exactly 7 days does.
                    if (diff.Days >= this.LastScanDaysCheck)
                    {
                        fireMissingScanEvents = true;
                    }
                }

            }

            // Only installs with a recorded analysis time fire here. A never-analysed install gets
            // no scan event or toaster, unlike LastNetBoosterOpti.
            if (lastAnalyzeIsNotSet == false && fireMissingScanEvents == true)
            {
                dynamic iExpando = new ExpandoObject();
                if (lastAnalyzeIsNotSet == true)
                    iExpando.LastEValuate = "none";
                else
                    iExpando.LastEValuate = talnenia.Common.Settings.UserData.LastAnalyzeRunTime.ToString();

                if (lastAnalyzeIsNotSet == false)
                {
                    iExpando.EventCount = talnenia.Common.Settings.UserData.TotalItemsScanned;
                    iExpando.ProblemCount = talnenia.Common.Settings.UserData.TotalProblems;
                    iExpando.ToastersDoNotProceed = talnenia.Common.Settings.UserData.SystemScanStatus;
                }
                else
                {
                    iExpando.EventCount = 0;
                    iExpando.ProblemCount = 0;
                    iExpando.ToastersDoNotProceed = "termstatus";
                }

                if (isSystemMechanic)
                {
                    EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SM_SCAN_REQUIRED, iExpando);
                }
                else if (isSystemMechanicPro)
                {
                    EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SMP_LAST_SCANNED, iExpando);
                }
                else if (isSMUD)
                {
                    EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SMP_LAST_SCANNED, iExpando);
                }
                else if (isSystemCheckup)
                {
                    EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SCU_LAST_SCANNED, iExpando);
                }
                else if (isSystemMechanicFree)
                {
                    EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SM_FREE_SCAN_REQUIRED, iExpando);
                }

                // Without a definition for scanEventId in ToasterList, or an event log entry with
                // that id, nothing is queued.
                EToastersEvent inEvent = ToasterList.Where(e => e.EventId == scanEventId).FirstOrDefault();

                EBTDisplayObject foundItem = null;
                if (inEvent != null)
                {
                    foundItem = CreateToasterDisplayObjectFromEventLog(inEvent);
                }
                if (foundItem == null)
                {
                    Logging.Log("ProcessToasters - Generating EBT - EventId: " + scanEventId.ToString() + " - EBTDTO is empty, rule not applied! Skipping this event.", Category.Info, Priority.Low);
                    return;
                }


                this.SetToastersQueue(foundItem);
                Logging.Log("ProcessToasters - Generating EBT - EventId: " + inEvent.EventId.ToString() + " - EBTDTO is NOT empty rule applied..added EBT", Category.Info, Priority.Low);
            }

        }

        /// <summary>
        /// Method <para>*LastNetBoosterOpti*</para>
        /// This method checks last NB optimize date from prefs file
        /// </summary>		
        private void LastNetBoosterOpti()
        {
            // Fires both when the optimisation date was never set and when it is at least
            // LastNBDaysCheck whole days old. With the default 30, 29 days 23 hours gives 29 and
            // does not fire.
            bool lastNBOIsNotSet = talnenia.Common.Settings.UserData.LastNetBoosterOptimization == DateTime.MinValue ? true : false;

            bool fireMissingNBEvent = false;

            if (lastNBOIsNotSet == false)
            {
                TimeSpan diff = DateTime.Now - talnenia.Common.Settings.UserData.LastNetBoosterOptimization;
                if (diff.Days >= this.LastNBDaysCheck)
                {
                    fireMissingNBEvent = true;
                }
            }

            if (lastNBOIsNotSet || fireMissingNBEvent)
            {
                dynamic iExpando = new ExpandoObject();
                if (lastNBOIsNotSet == true)
                    iExpando.LastEValuate = "none";
                else
                    iExpando.LastEValuate = talnenia.Common.Settings.UserData.LastNetBoosterOptimization.ToString();
                EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SMP_NETBOOSTERCHECK, iExpando);

                // The NetBooster toaster uses the fixed definition id SMP_NETBOOSTERCHECK; if
                // ToasterList has none, nothing is queued.
                EToastersEvent inEvent = ToasterList.Where(e => e.EventId == (int)MessagesIds.SMP_NETBOOSTERCHECK).FirstOrDefault();
                EBTDisplayObject foundItem = null;
                if (inEvent != null)
                {
                    foundItem = CreateToasterDisplayObjectFromEventLog(inEvent);
                }
                if (foundItem == null)
                {
                    Logging.Log("ProcessToasters - Generating EBT - EventId: " + ((int)MessagesIds.SMP_NETBOOSTERCHECK).ToString() + " - EBTDTO is empty, rule not applied! Skipping this event.", Category.Info, Priority.Low);
                    return;
                }

                this.SetToastersQueue(foundItem);
                Logging.Log("ProcessToasters - Generating EBT - EventId: " + inEvent.EventId.ToString() + " - EBTDTO is NOT empty rule applied..added EBT", Category.Info, Priority.Low);
            }

        }

        /// <summary>
        /// Method <para>*ProcessDisplayQueue*</para>
        /// This method reports and raises all toasters that are in queue
        /// </summary>		
        private async void ProcessDisplayQueue()
        {
            List<EBTDisplayObject> orderedlistbytime = new List<EBTDisplayObject>();
            try
            {
                // take a snapshot of the queue ordered by display time
                lock (critEventToasterTimeQueue)
                {
                    // Iterate a snapshot so the lock is not held while the helper runs. The
                    // snapshot holds the same objects as eBTQueueItems, so setting Displayed below
                    // marks the queued item itself, and the following save persists it. The
                    // earliest DisplayDateTime goes first and OrderId breaks ties.
                    orderedlistbytime = this.eBTQueueItems.OrderBy(x => x.DisplayDateTime).ThenBy(x => x.OrderId).ToList();
                }

                foreach (EBTDisplayObject eBTDTO in orderedlistbytime)
                {
                    if (eBTDTO != null)
                    {
                        if (eBTDTO.Displayed == false)
                        {

                            // Re-read for every item, so a display date written while this loop
                            // runs pushes the remaining items back.
                            LastToasterDT = CommonUtil.ReadLastToasterDisplayDateTime();
                            if (LastToasterDT != DateTime.MinValue)
                            {

                                // MinimumToasterInterval is in minutes and is raised to at least
                                // 480 (8 hours) once a last display date exists. The raised value
                                // stays on this instance, so later
                                // CreateToasterDisplayObjectFromEventLog calls also space items by
                                // 480 minutes.
                                if (MinimumToasterInterval < 480)
                                { Logging.Log("Fix interval, minimum interval reset to " + MinimumToasterInterval.ToString() + " seconds", Category.Debug, Priority.Low);

                                    MinimumToasterInterval = 480; }

                                //format last toaster + interval
                                DateTime dueDateTime = LastToasterDT.AddMinutes(this.MinimumToasterInterval);

                                // Both the item's own time and the spacing must have passed. With
                                // a last display at 10:00 and interval 480, the due time is 18:00.
                                // An item set for 12:00 is skipped at 15:00 and stays queued for a
                                // later pass.
                                if (DateTime.Now >= eBTDTO.DisplayDateTime && DateTime.Now >= dueDateTime)
                                {
                                    if (IsValidEBT(eBTDTO))
                                    {
                                        eBTDTO.Displayed = true;
                                        this.StreamToastersQueueItemToSettings();
                                    }
                                }
                                else
                                {
                                    Logging.Log("ProcessDisplayQueue-EBT is skipped because it's less than " + dueDateTime.ToString(), Category.Info, Priority.Low);
                                }
                            }
                            else if (DateTime.Now >= eBTDTO.DisplayDateTime)
                            {
                                if (IsValidEBT(eBTDTO))
                                {
                                    eBTDTO.Displayed = true;
                                    this.StreamToastersQueueItemToSettings();
                                }
                            }
                        }
                    }
                    System.Threading.Thread.Sleep(1000);
                }

                // The queue is cleared only when no item is left undisplayed. Until then displayed
                // items stay in it and still block new items for the same event id in
                // SetToastersQueue.
                RemoveDisplayedToasterFromQueue();

                // ProcessDisplayQueue is async void and this is its only await, placed after all
                // queue work. The method therefore runs synchronously through the whole queue
                // before control returns to the caller, and allDone is set only after that.
                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                Logging.Log("ProcessDisplayQueue - could not process the toaster display queue", ex, Category.Exception, Priority.Medium, false);
            }

        }

        /// <summary>
        /// Method <para>*RemoveDisplayedEvent*</para>
        /// This method clears the queue once all of its toasters have been displayed
        /// </summary>		
        private void RemoveDisplayedToasterFromQueue()
        {
            if (eBTQueueItems.Count > 0)
            {
                int Count = this.eBTQueueItems.Where(x => x.Displayed == false).Count();

                if (Count == 0)
                {
                    eBTQueueItems.Clear();
                    DeleteEBTList();
                    Logging.Log("Removing All Event from toasters queue", Category.Info, Priority.Low);
                }
            }
        }

        /// <summary>
        /// IsValidEBT method:
        /// Runs the ActiveSync helper for the given EBTDisplayObject and returns whether the toaster is valid to be displayed.
        /// </summary>
        private bool IsValidEBT(EBTDisplayObject eBTDO)
        {
            bool valid = false;

            System.Diagnostics.Process[] processList = System.Diagnostics.Process.GetProcesses();
            // While a process named ssudbootstrap is running no toaster is confirmed. The item
            // stays undisplayed in the queue and is tried again on a later pass.
            Process bgbooster = processList.Where(x => x.ProcessName.ToLower() == "ssudbootstrap").FirstOrDefault();
            if (bgbooster != null)
            {
                Logging.Log("IsValidEBT - " + (eBTDO == null ? "" : eBTDO.EventId) + " - System Mechanic is BgBooster it will terminate shortly..", Category.Info, Priority.Medium);
                return false;
            }

            // The argument is the helper path, the value taken from
            // CommonConstants.EventsTriggered and the event id, joined with DelimiterSingleColon.
            string argm = appLocation + CommonConstants.DelimiterSingleColon + gCurrentInstalledToolVersion + CommonConstants.DelimiterSingleColon + eBTDO.EventId.ToString();

            Logging.Log(argm, Category.Info, Priority.Low);

            // An empty appLocation means FullInitialize found the helper in neither folder, and
            // every toaster is then rejected.
            if (String.IsNullOrEmpty(appLocation))
            {
                Logging.Log("IsValidEBT - ACtiveSync location is empty..will not process event.", Category.Info, Priority.Low);
                return false;
            }
            
            Process a = CommonUtil.OpenWithStartInfo(appLocation, argm);
            // A null process means the helper could not be started; the toaster is rejected and
            // stays queued.
            if (a != null)
            {
                // This wait has no timeout. The worker thread polls once a second until the helper
                // exits. ProcessToasters stops waiting after its group interval, but this thread
                // keeps waiting.
                while (!a.HasExited){
                    System.Threading.Thread.Sleep(1000);
                }
                  
                int iTEstReturnVal = a.ExitCode;
                // Exit codes are read as follows. Zero or negative writes a history record and
                // returns true. 1 and 7 return false. Every other positive code is only logged and
                // returns true. Only the zero-or-negative path records the display in the history,
                // so the blackout and non-recursive checks see nothing for the other codes.
                if (iTEstReturnVal > 0)
                {
                    valid = true;
                    string sTEstReturnMsg = @"return code, eventId: " + eBTDO.EventId + " " + @"HintId:" + eBTDO.HintId + " ";
                    if (iTEstReturnVal == 1) //no condition checks
                    {
                        sTEstReturnMsg = sTEstReturnMsg + @"No condition checks@AS";
                        Logging.Log(sTEstReturnMsg, Category.Info, Priority.Low);
                        return false;
                    }
                    else if (iTEstReturnVal == 2)  // "Rule was applied: change datetime"
                    {
                        sTEstReturnMsg = sTEstReturnMsg + @"change datetime@AS";
                    }
                    if (iTEstReturnVal == 3) // "Rule was applied: datetime was empty: use now"
                    {
                        sTEstReturnMsg = sTEstReturnMsg + @"use now@AS";
                    }
                    else if (iTEstReturnVal == 4) // "Rule was applied: show"
                    {
                        sTEstReturnMsg = sTEstReturnMsg + @"show@AS";
                    }
                    else if (iTEstReturnVal == 5) // "Rule was applied: don't show"
                    {
                        sTEstReturnMsg = sTEstReturnMsg + @"don't show@AS";
                    }
                    else if (iTEstReturnVal == 6) // "Rule was applied: try recheck"
                    {
                        sTEstReturnMsg = sTEstReturnMsg + @"recheck@AS";
                    }
                    else if (iTEstReturnVal == 7) // "Rule was applied: postpone by 30 days"
                    {
                        // Postponement counts from the item's own DisplayDateTime, not from now.
                        // An item due at 10:00 today becomes due at 10:00 thirty days later. The
                        // queue is saved at once because the item stays queued with Displayed
                        // false.
                        eBTDO.DisplayDateTime = eBTDO.DisplayDateTime.AddDays(30);
                        this.StreamToastersQueueItemToSettings();
                        sTEstReturnMsg = sTEstReturnMsg + @"30 days@AS";
                        valid = false;
                    }
                    Logging.Log(sTEstReturnMsg, Category.Warn, Priority.Low);
                    return valid;
                }
                else
                {
                    Logging.Log("IsValidEBT - Event toaster does not match ActiveSync result. EventID: " + eBTDO.EventId, Category.Warn, Priority.Low);
                    SaveToasterHistory(eBTDO);
                    valid = true;
                    return valid;
                }
            }
            return valid;
        }

        /// <summary>
        /// Method <para>*SetToasterQueueMatched*</para>
        /// This method removes the given items from the toaster queue
        /// </summary>		
        private bool SetToasterQueueMatched(List<EBTDisplayObject> curEBTList)
        {
            bool necessityToRevalidateToasterQueue = false;
            lock (critEventToasterTimeQueue)
            {
                curEBTList.ForEach(delegate (EBTDisplayObject EBTDTOObj)
                {
                    // An item matches only on both event id and exact DisplayDateTime. When none
                    // matches, Remove gets null and returns false.
                    EBTDisplayObject foundExistItem = this.eBTQueueItems.Where(n => n.EventId == EBTDTOObj.EventId && n.DisplayDateTime == EBTDTOObj.DisplayDateTime).FirstOrDefault();
                    necessityToRevalidateToasterQueue = this.eBTQueueItems.Remove(foundExistItem);
                    if (necessityToRevalidateToasterQueue)
                    {
                        Logging.Log("Removed EBT from event queue, HintId: " + EBTDTOObj.HintId + " EventID: " + EBTDTOObj.EventId, Category.Info, Priority.Low);
                        this.StreamToastersQueueItemToSettings();
                    }
                });
            }

            return necessityToRevalidateToasterQueue;
        }

        /// <summary>
        /// Method <para>*SetToastersQueue*</para>
        /// This method adds the given item to the toaster queue if no item for its event exists yet
        /// </summary>		
        private void SetToastersQueue(EBTDisplayObject eBTDTO)
        {
            // Keeps at most one queue entry per event id, whatever its Displayed state. A new item
            // for an event already queued is dropped, not merged. This lock is taken before the
            // display-queue lock inside StreamToastersQueueItemToSettings; keep that order
            // wherever both are held.
            lock (critEventToasterTimeQueue)
            {
                // Retreive the most recent EBT for given EventId
                var existsEBT = this.eBTQueueItems.Where(x => x.EventId == eBTDTO.EventId).FirstOrDefault();
                // If an EBT for the given event does not exist, add it, and stream to settings!
                if (existsEBT == null)
                {
                    this.eBTQueueItems.Add(eBTDTO);
                    this.StreamToastersQueueItemToSettings();
                }
            }
        }

        /// <summary>
        /// Method <para>*StreamToastersQueueItemToSettings*</para>
        /// This method writes the current toaster queue to the settings
        /// </summary>		
        private void StreamToastersQueueItemToSettings()
        {
            // Serialises the whole queue, not one item. SetToastersQueue and
            // SetToasterQueueMatched call this while holding critEventToasterTimeQueue, so this
            // lock is taken second. On failure the setting keeps its previous contents.
            lock (critEventToasterDisplayQueue)
            {
                try
                {
                    talnenia.Common.Settings.AppData.EBTQueueItems = JsonConvert.SerializeObject(eBTQueueItems);
                }
                catch (Exception ex)
                {
                    Logging.Log("StreamToastersQueueItemToSettings Could not save toaster screen display items - " + ex.Message, Category.Info, Priority.Low);
                }

            }
        }

        /// <summary>
        /// Method <para>*IsValidToasterCondition*</para>
        /// This method checks if the toaster meets the qualifier for the event Id... no rules check 
        /// </summary>		
        private bool IsValidToasterCondition(EToastersEvent curEvent)
        {

            if (curEvent.IsEnabled == false)
            {
                Logging.Log("IsValidToasterCondition - not enabled therefore will not process eventId: " + curEvent.EventId.ToString(), Category.Info, Priority.Low);
                return false;
            }

            //Check if the event HAS been displayed before
            EToastersHistoryRecord eBTDispRecord = GetToastersHistoryRecord(curEvent.EventId);
            // GetToastersHistoryRecord returns only records with Displayed true, newest first.
            // Inside this block the record therefore always counts as displayed, and a
            // non-recursive event with any history record is never shown again.
            if (eBTDispRecord != null)
            {
                Logging.Log("IsValidToasterCondition - found in EBTHistory, has been previously displayed, eventId: " + curEvent.EventId.ToString(), Category.Info, Priority.Low);

                //If the event has been displayed, and is not re-occurring then return false.
                if ((eBTDispRecord.Displayed == true) && (curEvent.IsRecursive == false))
                {
                    Logging.Log("IsValidToasterCondition - found in EBTHistory, has been previously displayed, eventId: " + curEvent.EventId.ToString(), Category.Info, Priority.Low);
                    return false;
                }

                // Within the blackout period only an event with a higher priority may be displayed
                if ((DateTime.Now - eBTDispRecord.LastUpdated).TotalHours <= curEvent.BlackoutPeriod)
                {
                    int curEBTproi = Math.Abs(eBTDispRecord.Priority);
                    int eventPriority = curEvent.Priority;

                    if (curEBTproi >= eventPriority)
                    {
                        Logging.Log("IsValidToasterCondition - eventId: " + curEvent.EventId.ToString() + " skipping, within blackout period: " + curEvent.BlackoutPeriod.ToString() + " and LastDisplayDateTime: " + eBTDispRecord.LastUpdated.ToString(), Category.Info, Priority.Low);
                        return false;
                    }
                }
                return true;
            }
            else
            {
                Logging.Log("IsValidToasterCondition - eventId: " + curEvent.EventId.ToString() + " record not found in EBTHistory", Category.Info, Priority.Low);
            }

            return true;

        }

        /// <summary>
        /// Method <para>*CreateToasterDisplayObjectFromEventLog*</para>
        /// This method checks new scan (event) logs and creates new object to be scheduled for display
        /// </summary>		
        private EBTDisplayObject CreateToasterDisplayObjectFromEventLog(EToastersEvent curEvent)
        {
            EBTDisplayObject eBTDTO = null;
            // Creates an item only when the event log holds an entry with this event id and the
            // definition is enabled; otherwise it returns null and callers skip the event.
            // LastAnalyzeRun and LastNetBoosterOpti reach this without IsValidToasterCondition, so
            // this enabled check is the only one on their path.
            var most = CommonUtilEventsHelper.GetMostRecentEventLogEntry(curEvent.EventId);

            if (most != null)
            {
                if (curEvent.IsEnabled == true)
                {
                    eBTDTO = new EBTDisplayObject();
                    eBTDTO.EventId = curEvent.EventId.ToString();
                    eBTDTO.OrderId = curEvent.OrderId;


                    // Only the first toaster created by this instance is scheduled for now.
                    // localToastInSeries is never set back to false, so every later item, in this
                    // pass or a later one, gets now plus MinimumToasterInterval minutes. The
                    // offset is the same for each item, not cumulative: with interval 60 at 10:00,
                    // the second and third items are both due at 11:00.
                    if (localToastInSeries == false)
                    {
                        eBTDTO.DisplayDateTime = DateTime.Now;
                        localToastInSeries = true;
                    }
                    else
                    {
                        eBTDTO.DisplayDateTime = DateTime.Now.AddMinutes(MinimumToasterInterval);
                    }

                    EToastersHistoryRecord record = GetToastersHistoryRecord(curEvent.EventId);

                    // The delay applies only to events with a Delayed value and no displayed
                    // history record. Once an event has been shown it is no longer delayed.
                    if (curEvent.Delayed == 0)
                    { //if no delay, return EBT.
                        return eBTDTO;
                    }

                    if (record != null)
                    { //if there's a record, need to go back.
                        return eBTDTO;
                    }


                    //else calculate the delay:
                    TimeSpan diff = DateTime.Now - most.TimeGenerated;


                    Logging.Log(String.Format(@"EventId: {0} has occured before,and will not be displayed until after it has occured ({1}) hours ago.", curEvent.EventId, curEvent.Delayed.ToString()), Category.Info, Priority.Medium);
                    // The full Delayed hours are added, not the remainder. Take Delayed 24, an
                    // event logged 5 hours ago and a display time of 10:00: the item becomes due
                    // at 10:00 the next day, not 19 hours later. An event older than Delayed hours
                    // is not moved.
                    if (diff.TotalHours < curEvent.Delayed)
                    {
                        eBTDTO.DisplayDateTime = eBTDTO.DisplayDateTime.AddHours(curEvent.Delayed);
                        Logging.Log(String.Format(@"EventId: {0} will be delayed to display on {1}", curEvent.EventId, eBTDTO.DisplayDateTime.ToString()), Category.Info, Priority.Medium);
                    }

                    return eBTDTO;
                }

            }

            if (curEvent.IsEnabled == false)
            {
                Logging.Log(@"CreateToasterDisplayObjectFromEventLog : not enabled, EventId: " + curEvent.EventId.ToString(), Category.Info, Priority.Low);
            }

            return eBTDTO;
        }

        /// <summary>
        /// Method <para>*CreateToasterDisplayObjectFromEventId*</para>
        /// This method checks all event logs and creates new object to be scheduled for display
        /// </summary>		
        private EBTDisplayObject CreateToasterDisplayObjectFromEventId(long eventId)
        {
            EBTDisplayObject eBTObj = null;
            if (CommonUtilEventsHelper.GetMostRecentEventLogEntry(eventId) != null)
            {
                eBTObj = new EBTDisplayObject();
                eBTObj.EventId = eventId.ToString();
                eBTObj.OrderId = 0;
                eBTObj.DisplayDateTime = DateTime.Now;

                return eBTObj;
            }
            return eBTObj;
        }

        /// <summary>
        /// Method <para>*SaveToasterHistory*</para>
        /// This method updates history file and saves it
        /// </summary>		
        private void SaveToasterHistory(EBTDisplayObject eBTDTO)
        {
            // The hint id comes from the most recent TOASTER_SHOW entry, read as the text before its
            // first DelimiterSingleColon. With no such entry no history is written at all. A
            // message without the delimiter gives hint id 0. A non-numeric prefix or event id
            // throws, is only logged, and nothing is saved.
            var Event = CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.TOASTER_SHOW);

            if (Event == null)
                return;

            try
            {
                int SeparatorIndex = Event.Message.IndexOf(CommonConstants.DelimiterSingleColon, 0);
                int hintId = 0;

                if (SeparatorIndex != -1)
                {
                    hintId = Int32.Parse(Event.Message.Substring(0, SeparatorIndex));
                }
                EToastersHistoryRecord eBTDispRecord = new EToastersHistoryRecord();
                eBTDispRecord.Priority = eBTDTO.Priority;
                eBTDispRecord.LastUpdated = DateTime.Now;
                eBTDispRecord.Displayed = true;
                eBTDispRecord.EventID = Int32.Parse(eBTDTO.EventId);
                eBTDispRecord.HintID = hintId;
                // The newest record goes first; GetToastersHistoryRecord and the blackout check
                // rely on finding the latest display first.
                EBTRecords.Insert(0, eBTDispRecord);
                SaveHistory();

                Logging.Log("Update EBT history, showed event: " + eBTDTO.EventId, Category.Info, Priority.Low);
            }
            catch (Exception ex)
            {
                Logging.Log("SaveToasterHistory Could not parse EventId " + eBTDTO.EventId + CommonConstants.DelimiterSingleColon + ex.Message, Category.Exception, Priority.Low);
            }
        }


        /// <summary>
        /// Method <para>*SaveHistory*</para>
        /// This method saves json history
        /// </summary>		
        public void SaveHistory()
        {
            talnenia.Common.Settings.ToolData.EBTHistory = JsonConvert.SerializeObject(EBTRecords);
            Logging.Log("Saving toaster history to ToolData settings", Category.Info, Priority.Low);
        }

        /// <summary>
        /// Method <para>*ClearToasterHistory*</para>
        /// 	<para>
        /// 		This method clears the toaster history, the last display date and the saved queue.
        /// 	</para>
        /// </summary>
        public void ClearToasterHistory()
        {
            Logging.Log("Clearing all Toaster history", Category.Warn, Priority.Low);
            // Only the saved settings and the display-date file are cleared. EBTRecords stays in
            // memory until FullInitialize reloads it. LoadEBTList keeps a non-empty in-memory
            // queue when the saved one is empty.
            talnenia.Common.Settings.ToolData.EBTHistory = "";
            CommonUtil.DeleteToasterDisplayDateTimeFile();
            DeleteEBTList();
        }

        /// <summary>
        /// Method <para>*DeleteEBTList*</para>
        /// This method deletes all saved events
        /// </summary>		
        public void DeleteEBTList()
        {
            lock (critEventToasterDisplayQueue)
            {
                try
                {
                    // An empty string is what LoadEBTList and TestGetQueuedToasterCount treat as
                    // no saved queue.
                    talnenia.Common.Settings.AppData.EBTQueueItems = "";
                }
                catch (Exception ex)
                {
                    Logging.Log("Loading EBT Record: " + ex.Message, Category.Info, Priority.Low);
                }
            }
        }

        /// <summary>
        /// Method <para>**GetToastersHistoryRecord**</para>
        /// This method gets specific event assigned to a specific event id per the parameter if it exist in the toasters history file; null if not exists
        /// </summary>	
        public EToastersHistoryRecord GetToastersHistoryRecord(int eventId)
        {
            foreach (EToastersHistoryRecord toastersRecord in EBTRecords)
            {
                // Records not marked Displayed are ignored. The first match is the newest because
                // SaveToasterHistory inserts at index 0.
                if ((toastersRecord.EventID == eventId) && (toastersRecord.Displayed == true))
                {
                    Logging.Log("GetToastersHistoryRecord, Found an exiting Toasters History record, EventId: " + eventId.ToString(), Category.Info, Priority.Low);
                    return toastersRecord;
                }
            }
            return null;
        }



        /// <summary>
        /// Method <para>*TestGetInstalledProductString*</para>
        /// This method method returns installed product
        /// </summary>	
        public string TestGetInstalledProductString()
        {
            // GetProductData also updates ProductUninstallGUID and writes a log entry, so this
            // call changes the instance.
            GetProductData();
            return InstalledProductToUse.ToString();
        }

        /// <summary>
        /// TestGetInstalledProduct:
        /// This method method returns installed product
        /// </summary>	
        public InstalledProduct TestGetInstalledProduct()
        {
            GetProductData();
            return InstalledProductToUse;
        }


        /// <summary>
        ///  TestGetEBTList:
        ///  This method returns the saved toaster queue.
        /// </summary>	
        public List<EBTDisplayObject> TestGetEBTList()
        {
            // Returns the live queue list, not a copy; changes made by the caller affect the
            // queue.
            this.LoadEBTList();
            return this.eBTQueueItems;
        }

        /// <summary>
        ///  TestGetToasterHistoryRecords:
        ///  This method returns the toaster history records.
        /// </summary>	
        public List<EToastersHistoryRecord> TestGetToasterHistoryRecords()
        {
            GetEventsHistoryFromJson();
            return EBTRecords;
        }

        /// <summary>
        ///  TestGetQueuedToasterCount:
        ///  This method returns the number of queued toasters not yet displayed.
        /// </summary>	
        public int TestGetQueuedToasterCount()
        {
            var iRetPopUpsCnt = 0;

            var eBTListOnDisk = new List<EBTDisplayObject>();
            string jsonString = talnenia.Common.Settings.AppData.EBTQueueItems;
            if (!string.IsNullOrEmpty(jsonString))
            {
                eBTListOnDisk = JsonConvert.DeserializeObject<List<EBTDisplayObject>>(jsonString);
            }

            if (eBTListOnDisk != null)
            {
                if (eBTListOnDisk.Count > 0)
                {
                    // The saved setting only decides whether to count. The count itself comes from
                    // the in-memory queue, which may differ from what is saved.
                    iRetPopUpsCnt = this.eBTQueueItems.Where(x => x.Displayed == false).Count();
                }
            }
            return iRetPopUpsCnt;
        }

        /// <summary>
        ///  TestLoadEToasterEventDefinitions:
        ///  This method returns the toaster event definitions from the entitlement data.
        /// </summary>	
        public List<EToastersEvent> TestLoadEToasterEventDefinitions()
        {
            var toasterdeffromxml = new List<EToastersEvent>();

            if (!string.IsNullOrEmpty(EntitlementController.ToasterEventDefinitions.ToString()))
            {
                toasterdeffromxml = JsonConvert.DeserializeObject<List<EToastersEvent>>(EntitlementController.ToasterEventDefinitions.ToString());
            }

            return toasterdeffromxml;
        }

        /// <summary>
        /// TestMinimumToasterInterval:
        /// This method returns the minimum toaster interval of events from the entitlement data
        /// </summary>	
        public int TestMinimumToasterInterval()
        {
            return EntitlementController.EventsReportingMinInterval;
        }

    }
}
