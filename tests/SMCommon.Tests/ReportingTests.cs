/*
 * Checks the rules Utils applies before events and toasters are shown. ReportEvent passes a given
 * event once per EventsReportingMinInterval, provided the ToastEvents registry value exists, and
 * records what it passed in ToolData.ProcessedEvents. ToasterNextStart keeps a blackout end in
 * AppData, and HideTool writes per-tool expiry properties. The tests share the settings store, the
 * event log and HKLM with each other, so each one sets up the state it relies on first.
 */
using System;
using Microsoft.Win32;
using talnenia.Common;
using talnenia.Common.Settings;
using talnenia.Controller;
using Xunit;

namespace SMCommon.Tests
{
    public class ReportingTests
    {
        [Fact]
        public void ReportEvent_AllowsAnEventOncePerInterval()
        {
            TestStore.SetEntitlement("EventsReportingMinInterval", 60);
            using (var appKey = Registry.LocalMachine.CreateSubKey(ApplicationConstants.AppRegistryRootPath))
            {
                appKey.SetValue(CommonConstants.ToastEvents, 1);
            }
            // Clearing the record makes the first ReportEvent below count as new, whatever earlier
            // runs left behind.
            ToolData.ProcessedEvents = "";
            EventLogger.EventLogEntry(MessagesSource.esProductsGeneral, MessagesIds.RT_AVAILABLE_MEMORY, new[] { "low" });
            var entry = CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.RT_AVAILABLE_MEMORY);

            Assert.True(Utils.ReportEvent(entry));
            Assert.False(Utils.ReportEvent(entry));
            // Null passes even right after a refusal, so the interval applies only to real
            // entries.
            Assert.True(Utils.ReportEvent(null));
            Assert.Contains("\"InstanceId\":9003", ToolData.ProcessedEvents);
        }

        [Fact]
        public void ReportEvent_RefusesEventsWithoutToastEventsAndAllowsAllWithoutInterval()
        {
            EventLogger.EventLogEntry(MessagesSource.esProductsGeneral, MessagesIds.RT_AVAILABLE_MEMORY, new[] { "low" });
            var entry = CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.RT_AVAILABLE_MEMORY);
            TestStore.SetEntitlement("EventsReportingMinInterval", 60);
            using (var appKey = Registry.LocalMachine.CreateSubKey(ApplicationConstants.AppRegistryRootPath))
            {
                // false means no exception is thrown when the value is already absent.
                appKey.DeleteValue(CommonConstants.ToastEvents, false);
            }
            Assert.False(Utils.ReportEvent(entry));

            // With no interval entitlement every event passes, even though the ToastEvents value
            // is still missing.
            TestStore.SetEntitlement("EventsReportingMinInterval", null);
            Assert.True(Utils.ReportEvent(entry));
        }

        [Fact]
        public void ToasterNextStart_KeepsTheBlackoutInTheSettings()
        {
            AppData.ToasterNextStartDateTimeString = DateTime.MinValue;
            // From MinValue the blackout is long over, so the first call passes and sets the next
            // start 120 minutes ahead; the second call falls inside that window.
            Assert.True(Utils.ToasterNextStart(120));
            Assert.False(Utils.ToasterNextStart(120));
            Assert.InRange(AppData.ToasterNextStartDateTimeString, DateTime.Now.AddMinutes(119), DateTime.Now.AddMinutes(121));

            AppData.ToasterNextStartDateTimeString = DateTime.Now.AddMinutes(-1);
            // A next start one minute in the past has expired, so any interval passes.
            Assert.True(Utils.ToasterNextStart(30));

            // Zero minutes is not taken literally: the call refuses and sets the next start about
            // 4320 minutes, three days, ahead.
            Assert.False(Utils.ToasterNextStart(0));
            Assert.InRange(AppData.ToasterNextStartDateTimeString, DateTime.Now.AddMinutes(4319), DateTime.Now.AddMinutes(4321));
        }

        [Fact]
        public void HideTool_StoresTheExpiryUnderThePerToolName()
        {
            // 2000 hours stores the DontShowToolAgain text instead of a date, credit true writes
            // the Credit name as DateTime ticks 24 hours ahead, and 0 hours stores an empty
            // string.
            Utils.HideTool(77, 2000, false);
            Utils.HideTool(77, 24, true);
            Utils.HideTool(78, 0, false);

            var settings = TestStore.Settings();
            Assert.Contains(settings.Properties(), p => p.Name.StartsWith("UserData." + UserData.HideToolExpiryDate) && p.Name.EndsWith("77")
                && (string)p.Value == talnenia.Resources.Resources.Resources.DontShowToolAgain);
            Assert.Contains(settings.Properties(), p => p.Name.StartsWith("UserData." + UserData.CreditHideToolExpiryDate) && p.Name.EndsWith("77")
                && Math.Abs(new DateTime(long.Parse((string)p.Value)).Subtract(DateTime.Now.AddHours(24)).TotalMinutes) < 1);
            Assert.Contains(settings.Properties(), p => p.Name.StartsWith("UserData." + UserData.HideToolExpiryDate) && p.Name.EndsWith("78")
                && (string)p.Value == "");
        }
    }
}
