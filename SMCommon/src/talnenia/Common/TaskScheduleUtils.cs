/*
 * Creates and removes Windows Task Scheduler tasks through the Microsoft.Win32.TaskScheduler
 * wrapper, naming tasks with the CommonConstants.TaskRoot prefix. The Smart Active Care path
 * builds one task per weekday, 0 for Sunday through 6, from the user's per-day schedule strings.
 * It uses a weekly trigger at the parsed time, or an idle trigger when the string is empty, and
 * deletes any existing task before registering. ScheduleATask registers a caller-built trigger and
 * action with shared power and idle settings. The methods that call the scheduler catch
 * exceptions, so failures show only as missing tasks, false or null.
 */
using talnenia.Common;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using talnenia.Controller;
using Settings = talnenia.Common.Settings;

namespace talnenia.Common
{
    public class TaskScheduleUtils
    {
        // Remove the task if it exists
        private static void SafeStopAndDeleteTask(TaskService tasksrv, string taskName)
        {
            // Errors are ignored so a missing or undeletable task does not stop ScheduleATask from
            // registering.
            try
            {
                var task = tasksrv.GetTask(CommonConstants.TaskRoot + taskName);
                if (task != null)
                {
                    tasksrv.RootFolder.DeleteTask(task.Path, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing without the entitlement; the schedule array must hold at least seven
        /// entries, and a shorter one throws here uncaught.
        /// </summary>
        public static void SetSmartActiveCareTasks()
        {
            if (EntitlementController.SmartActiveCareEnabled)
            {
                for (int dow = 0; dow < 7; dow++)
                {
                    SetSmartActiveCareDailyTask(dow, 
                        Settings.UserData.SmartActiveCareDailySchedules[dow]);
                }
            }
        }

        private static void SetSmartActiveCareDailyTask(int dayOfWeek, string scheduleTime)
        {
            try
            {
                // Values outside 0..6 are skipped without registering anything.
                if (dayOfWeek >= 0 && dayOfWeek <= 6)
                {
                    string curTimeStr = DateTime.Now.ToString(@"HH\:mm", CultureInfo.InvariantCulture);
#pragma warning disable RECS0165
                    // A parseable "21:30" gives 21:30; any other string falls back to the current
                    // time, which always parses.
                    var hasScheduleTime = TimeSpan.TryParseExact(scheduleTime, @"hh\:mm", CultureInfo.InvariantCulture, out TimeSpan schedTimeSpan) ||
#pragma warning restore RECS0165
                        TimeSpan.TryParseExact(curTimeStr, @"hh\:mm", CultureInfo.InvariantCulture, out schedTimeSpan);
                    // Maps 0..6 onto the wrapper's day flags, e.g. 3 (Wednesday) becomes 1 << 3 =
                    // 8.
                    DaysOfTheWeek DOW = (DaysOfTheWeek)(1 << dayOfWeek);
                    using TaskService tasksrv = new TaskService();

                    // DayOfWeek names are culture independent, so day 3 always yields the suffix
                    // "Wednesday".
                    string taskName = TaskSchedulerConstants.SmartScanTaskName + ((System.DayOfWeek)dayOfWeek).ToString();
                    if (tasksrv.GetTask(CommonConstants.TaskRoot + taskName) != null)
                    {
                        tasksrv.RootFolder.DeleteTask(CommonConstants.TaskRoot + taskName, false);
                    }
                    TaskDefinition tasknow = tasksrv.NewTask();
                    tasknow.RegistrationInfo.Description = @"This is a task to run " + ((System.DayOfWeek)dayOfWeek).ToString() + " at the user scheduled time of " + scheduleTime + @".";
                    // Runs as the current user with an interactive token at the highest run level.
                    tasknow.Principal.UserId = WindowsIdentity.GetCurrent().Name;
                    tasknow.Principal.LogonType = TaskLogonType.InteractiveToken;
                    tasknow.Principal.RunLevel = TaskRunLevel.Highest;
                    tasknow.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
                    tasknow.RegistrationInfo.Author = CommonConstants.CompanyName;
                    tasknow.Settings.DisallowStartIfOnBatteries = Settings.UserData.DontRunOnBatteryCheckBox;
                    tasknow.Settings.WakeToRun = Settings.UserData.WakeACCheckbox;

                    // If there is a schedule time use a weekly trigger to run weekly on the specified day & time,
                    // otherwise set up an on-idle trigger
                    if (!string.IsNullOrEmpty(scheduleTime))
                    {
                        // The constructor's Sunday and interval are replaced by the initializer
                        // values.
                        WeeklyTrigger WT = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1)
                        {
                            DaysOfWeek = DOW,
                            StartBoundary = DateTime.Today.AddDays((dayOfWeek - (int)DateTime.Today.DayOfWeek + 7) % 7).Date + schedTimeSpan,
                            WeeksInterval = 1,
                        };
                        tasknow.Triggers.Add(WT);
                    }
                    else
                    {
                        // The idle trigger gets the same computed date at midnight and no time of
                        // day.
                        IdleTrigger IT = new IdleTrigger
                        {
                            StartBoundary = DateTime.Today.AddDays((dayOfWeek - (int)DateTime.Today.DayOfWeek + 7) % 7).Date
                        };
                        tasknow.Triggers.Add(IT);
                    }

                    string localSMPath = SMCommon.SMConstants.AppLocation;
                    // The executable runs with the application folder as its working directory.
                    var action = new ExecAction(Path.Combine(localSMPath, TalneniaFolderPaths.SystemMechanicExecutableName),
                        TaskSchedulerConstants.ActiveCareActionExecArgs, localSMPath);
                    tasknow.Actions.Add(action);
                    tasksrv.RootFolder.RegisterTaskDefinition(CommonConstants.TaskRoot + taskName, tasknow);
                }
            }
            catch (COMException)
            {
            }
            catch (System.Exception)
            {
            }
        }


        public static void DeleteAllSmartActiveCareTasks()
        {
            for (int dow = 0; dow < 7; dow++)
            {
                // Each day is deleted independently; a failure on one day does not stop the rest.
                DeleteDailySmartActiveCareTask(dow);
            }
        }

        // Delete an existing smart active care task 
        private static void DeleteDailySmartActiveCareTask(int dayOfWeek)
        {
            try
            {
                {

                    // Must build the same name as SetSmartActiveCareDailyTask, or that day's task
                    // is left behind.
                    string taskName = TaskSchedulerConstants.SmartScanTaskName + ((System.DayOfWeek)dayOfWeek).ToString();
                    using TaskService tasksrv = new TaskService();
                    if (tasksrv.GetTask(CommonConstants.TaskRoot + taskName) != null)
                    {
                        tasksrv.RootFolder.DeleteTask(CommonConstants.TaskRoot + taskName, false);
                    }
                }
            }
            catch
            {
            }
        }


        // This will set up our task scheduler maintenance job, bassed off the settings file
        public static void ScheduleATask(Trigger trigger, ExecAction action, string taskName, string taskDesc, bool startOnIdle, TimeSpan idleTime)
        {
            // Any failure while building or registering is discarded, leaving no task.
            try
            {
                using (TaskService tasksrv = new TaskService())
                {
                    SafeStopAndDeleteTask(tasksrv, taskName);
                    {
                        // Create a new task definition and assign properties
                        TaskDefinition tasknow = tasksrv.NewTask();
                        tasknow.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
                        tasknow.RegistrationInfo.Description = taskDesc;
                        tasknow.RegistrationInfo.Author = CommonConstants.CompanyName;

                        // Create a new trigger
                        tasknow.Triggers.Add(trigger);

                        // Create a new action
                        tasknow.Actions.Add(action);
                        tasknow.Settings.DisallowStartIfOnBatteries = Settings.UserData.DontRunOnBatteryCheckBox; //Task should not start if on battery
                        tasknow.Settings.WakeToRun = Settings.UserData.WakeACCheckbox;      //When Idle - wake computer
                        tasknow.Settings.StopIfGoingOnBatteries = false;    //If the task is still not done... keep going if going onto battery
                        tasknow.Settings.StartWhenAvailable = true;
                        tasknow.Settings.IdleSettings.RestartOnIdle = startOnIdle;
                        tasknow.Settings.IdleSettings.StopOnIdleEnd = false;

                        //We don't want any task time limits on our tasks
                        tasknow.Settings.ExecutionTimeLimit = TimeSpan.Zero;

                        // TimeSpan.MinValue leaves idle settings at their defaults; otherwise idle
                        // duration is fixed at five minutes and idleTime becomes the wait timeout.
                        if (idleTime != TimeSpan.MinValue)
                        {
                            tasknow.Settings.IdleSettings.IdleDuration = TimeSpan.FromMinutes(5);
                            tasknow.Settings.IdleSettings.WaitTimeout = idleTime;
                        }

                        // startOnIdle drives both RestartOnIdle and RunOnlyIfIdle.
                        tasknow.Settings.RunOnlyIfIdle = startOnIdle;

                        //This is needed for the scheduled task to be able to call our UI to do displays
                        tasknow.Principal.RunLevel = TaskRunLevel.Highest;
                        tasknow.Principal.LogonType = TaskLogonType.InteractiveToken;
                        // Assigned to the Users group, and registered with CreateOrUpdate, an
                        // interactive token and no stored credentials.
                        tasknow.Principal.GroupId = @"BUILTIN\Users";

                        // Register the task
                        tasksrv.RootFolder.RegisterTaskDefinition(CommonConstants.TaskRoot + taskName, tasknow,
                                                                             TaskCreation.CreateOrUpdate,
                                                                             null,
                                                                             null, TaskLogonType.InteractiveToken, null);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The name must already include any folder prefix, since TaskRoot is not added here;
        /// errors also return false.
        /// </summary>
        public static bool TaskExists(string taskName)
        {
            try
            {
                using (TaskService tasksrv = new TaskService())
                {
                    return (tasksrv.GetTask(taskName) != null);
                }
            }
            catch
            {
                return false;
            }
        }

        public static void talneniaDeleteScheduledTask (string taskName)
        {
            // Prefixes TaskRoot, matching how this class registers its tasks.
            talneniaDeleteScheduledTask(taskName, CommonConstants.TaskRoot);
        }

        private static void talneniaDeleteScheduledTask(string taskName, string taskRoot)
        {
            try
            {
                using (TaskService tasksrv = new TaskService())
                {
                    var task = tasksrv.GetTask(taskRoot + taskName);
                    if (task != null)
                    {
                        // Passing false asks the wrapper not to throw when the task is gone.
                        tasksrv.RootFolder.DeleteTask(task.Path, false);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Searches all folders for a task by that name and returns its first trigger, or null when
        /// absent or on error.
        /// </summary>
        public static Trigger GetTaskTrigger(string TaskName)
        {
            Trigger trigger = null;
            try
            {
                using (TaskService tasksrv = new TaskService())
                {
                    Microsoft.Win32.TaskScheduler.Task task = tasksrv.FindTask(TaskName, true);
                    if (task != null)
                    {
                        trigger = task.Definition.Triggers.FirstOrDefault();
                    }
                }
            }
            catch
            {
            }
            return trigger;
        }

        /// <summary>
        /// Defaults for a scheduled-task options screen; ScheduleTimes is static, so one array is
        /// shared by every instance.
        /// </summary>
        public class TaskScheduledSettings
        {
            // these are drop-down indexes, not actual values - do not change the order 
            public static int[] ScheduleTimes = new int[] { 0, 3, 6, 12, 24, 48, 72, 96, 120, 144, 168, 336, 720 };
            public int HoursIntervalIndex = 6;  // Two days from the drop-down
            public bool WakeToRun = true;   // Wake up the computer
            public bool DisallowStartIfOnBatteryPower = true; // Don't run on batteries
            public bool IsEnabled = true; // Is the task enabled or disabled
        }
    }

}
