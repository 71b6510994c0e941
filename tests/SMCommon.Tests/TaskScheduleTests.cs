/*
 * Tests for TaskScheduleUtils on top of the TaskScheduler library: the seven smart-scan tasks, one
 * per weekday and gated by the SmartActiveCareEnabled entitlement, and a single idle-only task
 * registered and removed by name. Task paths for TaskExists are CommonConstants.TaskRoot plus the
 * task name, while GetTaskTrigger and the delete call take the bare name. The schedule array is
 * indexed like DayOfWeek, Sunday first, so index 1 is Monday at 09:30 and index 6 Saturday at
 * 18:00.
 */
using System;
using Microsoft.Win32.TaskScheduler;
using talnenia.Common;
using talnenia.Common.Settings;
using Xunit;

namespace SMCommon.Tests
{
    public class TaskScheduleTests
    {
        private static bool SmartTaskExists(DayOfWeek day)
        {
            // The day's enum name, such as Monday, is appended to the smart-scan task name.
            return TaskScheduleUtils.TaskExists(CommonConstants.TaskRoot + TaskSchedulerConstants.SmartScanTaskName + day);
        }

        [Fact]
        public void SetSmartActiveCareTasks_SchedulesTheWeekOnlyWhenTheEntitlementAllowsIt()
        {
            // Starting with no smart tasks keeps tasks left over from earlier runs from satisfying
            // the asserts.
            TaskScheduleUtils.DeleteAllSmartActiveCareTasks();
            UserData.SmartActiveCareDailySchedules = new[] { "", "09:30", "", "", "", "", "18:00" };
            TestStore.SetEntitlement("SmartActiveCareEnabled", 0);
            // With the entitlement at 0 no task is created, as the Monday check shows.
            TaskScheduleUtils.SetSmartActiveCareTasks();
            Assert.False(SmartTaskExists(DayOfWeek.Monday));

            TestStore.SetEntitlement("SmartActiveCareEnabled", 1);
            try
            {
                TaskScheduleUtils.SetSmartActiveCareTasks();

                // Every day gets a task, including those with an empty time.
                foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
                    Assert.True(SmartTaskExists(day));
                // A set time gives a WeeklyTrigger for that day whose start boundary falls on that
                // weekday at the given time.
                var monday = Assert.IsType<WeeklyTrigger>(TaskScheduleUtils.GetTaskTrigger(TaskSchedulerConstants.SmartScanTaskName + "Monday"));
                Assert.Equal(DaysOfTheWeek.Monday, monday.DaysOfWeek);
                Assert.Equal(DayOfWeek.Monday, monday.StartBoundary.DayOfWeek);
                Assert.Equal(new TimeSpan(9, 30, 0), monday.StartBoundary.TimeOfDay);
                Assert.Equal(new TimeSpan(18, 0, 0), TaskScheduleUtils.GetTaskTrigger(TaskSchedulerConstants.SmartScanTaskName + "Saturday").StartBoundary.TimeOfDay);
                // Sunday's entry is empty, which yields an IdleTrigger instead of a weekly one.
                Assert.IsType<IdleTrigger>(TaskScheduleUtils.GetTaskTrigger(TaskSchedulerConstants.SmartScanTaskName + "Sunday"));

                TaskScheduleUtils.DeleteAllSmartActiveCareTasks();
                foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
                    Assert.False(SmartTaskExists(day));
            }
            finally
            {
                TestStore.SetEntitlement("SmartActiveCareEnabled", null);
            }
        }

        [Fact]
        public void ScheduleATask_RegistersATaskThatIsFoundAndDeleted()
        {
            // The WeeklyTrigger repeats every second week; the asserts show that the true argument
            // turns on RunOnlyIfIdle and the TimeSpan becomes the idle wait timeout.
            TaskScheduleUtils.ScheduleATask(new WeeklyTrigger(DaysOfTheWeek.Friday, 2), new ExecAction("/bin/true", "-x", "/tmp"), "Maintenance", "Weekly maintenance", true, TimeSpan.FromMinutes(30));

            Assert.True(TaskScheduleUtils.TaskExists(CommonConstants.TaskRoot + "Maintenance"));
            Assert.Equal(DaysOfTheWeek.Friday, Assert.IsType<WeeklyTrigger>(TaskScheduleUtils.GetTaskTrigger("Maintenance")).DaysOfWeek);
            var definition = new TaskService().GetTask(CommonConstants.TaskRoot + "Maintenance").Definition;
            Assert.True(definition.Settings.RunOnlyIfIdle);
            Assert.Equal(TimeSpan.FromMinutes(30), definition.Settings.IdleSettings.WaitTimeout);
            // The task runs under the BUILTIN\Users group.
            Assert.Equal(@"BUILTIN\Users", definition.Principal.GroupId);

            TaskScheduleUtils.talneniaDeleteScheduledTask("Maintenance");
            Assert.False(TaskScheduleUtils.TaskExists(CommonConstants.TaskRoot + "Maintenance"));
            // After deletion GetTaskTrigger gives null rather than throwing.
            Assert.Null(TaskScheduleUtils.GetTaskTrigger("Maintenance"));
        }
    }
}
