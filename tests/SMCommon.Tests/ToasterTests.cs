/*
 * Tests for the EToasterProcessor singleton and the Utils toaster helpers: queued toasters in
 * AppData.EBTQueueItems, history in ToolData.EBTHistory, both stored as JSON text, and the request
 * and content documents built from event-log entries. Because every test shares the one processor,
 * the constructor clears its history and in-memory list, and both constructor and Dispose clear
 * ACTIVECARE_EXIT_CODE, which RunQueue sets to choose the exit code ProcessToasters acts on. The
 * event log keeps its entries between tests, so event counts are compared against a count taken
 * beforehand rather than against fixed numbers.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SMCommon.EventToasters;
using talnenia.Common;
using talnenia.Common.Settings;
using talnenia.Controller;
using talnenia.EntitlementDefinitions.EventsToasters;
using Xunit;

namespace SMCommon.Tests
{
    public class ToasterTests : IDisposable
    {
        private readonly EToasterProcessor processor = EToasterProcessor.Instance;

        public ToasterTests()
        {
            Environment.SetEnvironmentVariable("ACTIVECARE_EXIT_CODE", null);
            processor.ClearToasterHistory();
            processor.TestGetEBTList().Clear();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ACTIVECARE_EXIT_CODE", null);
            TestStore.SetEntitlement(EntConst.Ent_ProductId, null);
            TestStore.SetEntitlement(EntConst.Ent_ExpDate, null);
            TestStore.SetEntitlement("ToasterEventDefinitions", null);
        }

        [Fact]
        public void ProcessToasters_WithAnExpiredLicence_ShowsTheExpiredToasterOncePerDay()
        {
            TestStore.SetEntitlement(EntConst.Ent_ProductId, ApplicationConstants.SMUDProductId);
            TestStore.SetEntitlement(EntConst.Ent_ExpDate, DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            // The definitions are given out of OrderId order; ToasterList later lists 1301 first,
            // so they are sorted by OrderId.
            TestStore.SetEntitlement("ToasterEventDefinitions", "[{\"EventId\":1302,\"OrderId\":2},{\"EventId\":1301,\"OrderId\":1}]");
            int expired = TestMachine.EventCount((long)MessagesIds.SMUD_LICENSE_EXPIRED);
            int shown = TestMachine.EventCount((long)MessagesIds.TOASTER_SHOW);

            // An expiry date of yesterday raises one licence-expired event and one toaster-show
            // event and writes one history record whose EventID and HintID are both the expired
            // event id.
            processor.ProcessToasters();

            Assert.Equal(expired + 1, TestMachine.EventCount((long)MessagesIds.SMUD_LICENSE_EXPIRED));
            Assert.Equal(shown + 1, TestMachine.EventCount((long)MessagesIds.TOASTER_SHOW));
            var record = Assert.Single(processor.TestGetToasterHistoryRecords());
            Assert.Equal(CommonConstants.SMUDAppLicenseExpiredEventId, record.EventID);
            Assert.Equal(CommonConstants.SMUDAppLicenseExpiredEventId, record.HintID);
            Assert.Equal(new[] { 1301, 1302 }, processor.ToasterList.Select(definition => definition.EventId));

            // A second run on the same day shows nothing and adds no record, which is the
            // once-per-day rule.
            processor.ProcessToasters();

            Assert.Equal(shown + 1, TestMachine.EventCount((long)MessagesIds.TOASTER_SHOW));
            Assert.Single(processor.TestGetToasterHistoryRecords());
        }

        [Fact]
        public void StartUpEvent_IsLoggedOnceForTheSameParts()
        {
            // An earlier start event with different parts is logged first, so the private
            // allEventsCheck, reached by reflection, has something to compare against.
            EventLogger.EventLogEntry(MessagesSource.esProductsGeneral, MessagesIds.INFO_E1, new[] { "an earlier start" });
            int logged = TestMachine.EventCount((long)MessagesIds.INFO_E1);
            MethodInfo allEventsCheck = typeof(EToasterProcessor).GetMethod("allEventsCheck", BindingFlags.NonPublic | BindingFlags.Instance);

            // Two calls log only one INFO_E1; the second sees the same parts already logged and
            // skips, and the message logged equals the first string CheckAndLogEvents returns.
            allEventsCheck.Invoke(processor, null);
            allEventsCheck.Invoke(processor, null);

            Assert.Equal(logged + 1, TestMachine.EventCount((long)MessagesIds.INFO_E1));
            Assert.Equal(CommonUtil.CheckAndLogEvents()[0], CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.INFO_E1).Message);
        }

        [Fact]
        public void HistoryAndQueue_AreReadAndClearedFromTheSettings()
        {
            // Two records share EventID 1301; the lookup returns the one with HintID 5, the second
            // for 1301 and the one marked displayed, and an unknown id gives null.
            ToolData.EBTHistory = JsonConvert.SerializeObject(new[]
            {
                new EToastersHistoryRecord { EventID = 1301, HintID = 4, Displayed = false },
                new EToastersHistoryRecord { EventID = 1301, HintID = 5, Displayed = true },
                new EToastersHistoryRecord { EventID = 1302, HintID = 6, Displayed = true },
            });
            Assert.Equal(3, processor.TestGetToasterHistoryRecords().Count);
            Assert.Equal(5, processor.GetToastersHistoryRecord(1301).HintID);
            Assert.Null(processor.GetToastersHistoryRecord(1399));

            AppData.EBTQueueItems = JsonConvert.SerializeObject(new[]
            {
                new EBTDisplayObject { EventId = "1301" },
                new EBTDisplayObject { EventId = "1302" },
                new EBTDisplayObject { EventId = "1303", Displayed = true },
            });
            // All three queue items are read, but only the two not displayed count as queued.
            Assert.Equal(3, processor.TestGetEBTList().Count);
            Assert.Equal(2, processor.TestGetQueuedToasterCount());

            processor.DeleteEBTList();
            Assert.Equal("", AppData.EBTQueueItems);
            Assert.Equal(0, processor.TestGetQueuedToasterCount());

            AppData.EBTQueueItems = "[{\"EventId\":\"1301\"}]";
            // ClearToasterHistory also empties the queue and resets the last display time, which
            // then reads back as DateTime.MinValue.
            File.WriteAllText(CommonUtil.LastToasterDisplayDateTimeFile, DateTime.Now.ToString("o"));
            processor.ClearToasterHistory();
            Assert.Equal("", ToolData.EBTHistory);
            Assert.Equal("", AppData.EBTQueueItems);
            Assert.Equal(DateTime.MinValue, CommonUtil.ReadLastToasterDisplayDateTime());
        }

        [Fact]
        public void GetToasterContent_MergesTheEventMessageAndGivesEmptyWhenTheServiceIsDown()
        {
            // One entry is logged with a JSON object built from an ExpandoObject and one with
            // plain text, so GetToasterContent is checked on both kinds.
            dynamic message = new ExpandoObject();
            message.LastEValuate = "none";
            EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SMP_NETBOOSTERCHECK, message);
            var jsonEntry = CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.SMP_NETBOOSTERCHECK);
            EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SM_LOW_DISKSPACE, new[] { "Disk full" });
            var textEntry = CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.SM_LOW_DISKSPACE);

            // A nested object is merged whole; a braced span that is not JSON is plain text.
            EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SM_LOW_DISKSPACE, new[] { "{\"Disk\":{\"Free\":5}}" });
            var request = JObject.Parse(Utils.GetRequest(ToasterType.Popup, CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.SM_LOW_DISKSPACE)));
            Assert.Equal(5, (int)request["Disk"]["Free"]);
            EventLogger.EventLogEntry(MessagesSource.enSystemMechanic, MessagesIds.SM_LOW_DISKSPACE, new[] { "Scan {6F9619FF-8B86-D011-B42D-00C04FC964FF} done" });
            request = JObject.Parse(Utils.GetRequest(ToasterType.Popup, CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.SM_LOW_DISKSPACE)));
            // Plain text becomes a key set to true with its spaces removed, so "Disk full" later
            // turns into "Diskfull".
            Assert.True((bool)request["Scan{6F9619FF-8B86-D011-B42D-00C04FC964FF}done"]);

            // A local ToasterService is started at the entitlement service host, and the returned
            // document carries the instance id, toaster type, language and event keys.
            var service = new ToasterService.ToasterService();
            service.Start(ApplicationConstants.EntitlementServiceHost + "/");
            try
            {
                var document = JObject.Parse(Utils.GetToasterContent(ToasterType.Popup, jsonEntry));
                Assert.Equal((long)MessagesIds.SMP_NETBOOSTERCHECK, (long)document["InstanceId"]);
                Assert.Equal((int)ToasterType.Popup, (int)document["ToasterType"]);
                Assert.Equal(AppData.Language, (string)document["Language"]);
                Assert.Equal("none", (string)document["EventKeys"]["LastEValuate"]);

                document = JObject.Parse(Utils.GetToasterContent(ToasterType.Popup, textEntry));
                Assert.True((bool)document["EventKeys"]["Diskfull"]);
            }
            finally
            {
                service.Stop();
            }

            // Once the service is stopped the call gives an empty string and logs a "GetToaster
            // failed" exception line to SMCommon.log.
            Assert.Equal("", Utils.GetToasterContent(ToasterType.Popup, jsonEntry));
            Assert.Contains("GetToaster failed", File.ReadLines(Path.Combine(TalneniaFolderPaths.LogsFolder, "SMCommon.log")).Last(line => line.Contains("[Exception/")));
        }

        /// <summary>
        /// Saves a one-item queue for event 1301 due at the given time, runs the processor with the
        /// given exit code and reads the queue back: its single item, or null when the queue was
        /// emptied.
        /// </summary>
        private EBTDisplayObject RunQueue(DateTime due, string exitCode)
        {
            AppData.EBTQueueItems = JsonConvert.SerializeObject(new[] { new EBTDisplayObject { EventId = "1301", DisplayDateTime = due } });
            Environment.SetEnvironmentVariable("ACTIVECARE_EXIT_CODE", exitCode);
            processor.ProcessToasters();
            return JsonConvert.DeserializeObject<EBTDisplayObject[]>(AppData.EBTQueueItems)?.Single();
        }

        [Fact]
        public void ProcessToasters_ShowsTheSavedQueueByTheHelpersExitCode()
        {
            DateTime due = DateTime.Now.AddHours(-1);

            // With exit code 7 the item stays undisplayed and its due time moves 30 days past the
            // old one.
            var postponed = RunQueue(due, "7");
            Assert.False(postponed.Displayed);
            Assert.Equal(due.AddDays(30), postponed.DisplayDateTime);

            // Exit code 1 leaves the item exactly as it was.
            var undisplayed = RunQueue(due, "1");
            Assert.False(undisplayed.Displayed);
            Assert.Equal(due, undisplayed.DisplayDateTime);

            // Exit code 0 removes the item, empties the queue and records 1301 in the history.
            Assert.Null(RunQueue(due, "0"));
            Assert.Equal("", AppData.EBTQueueItems);
            Assert.Equal(1301, processor.TestGetToasterHistoryRecords().First().EventID);
        }
    }
}
