// Stand-in for the Windows Task Scheduler service behind Microsoft.Win32.TaskScheduler, which does
// not run under Mono. Registered tasks (path, definition with its triggers, actions, principal and
// settings) are kept as JSON files in one folder, so that a later TaskService in any process finds
// them. The folder is TaskScheduler/Tasks under the common application data folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Microsoft.Win32.TaskScheduler
{
	[Flags]
	public enum DaysOfTheWeek : short
	{
		Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64, AllDays = 127
	}

	public enum TaskLogonType { None, Password, S4U, InteractiveToken, Group, ServiceAccount, InteractiveTokenOrPassword }

	public enum TaskRunLevel { LUA, Highest }

	public enum TaskInstancesPolicy { Parallel, Queue, IgnoreNew, StopExisting }

	public enum TaskCreation { Create = 2, Update = 4, CreateOrUpdate = 6, Disable = 8, DontAddPrincipalAce = 16, IgnoreRegistrationTriggers = 32 }

	public abstract class Trigger
	{
		public DateTime StartBoundary { get; set; }
	}

	public class WeeklyTrigger : Trigger
	{
		public WeeklyTrigger(DaysOfTheWeek daysOfWeek = DaysOfTheWeek.Sunday, short weeksInterval = 1)
		{
			DaysOfWeek = daysOfWeek;
			WeeksInterval = weeksInterval;
		}

		public DaysOfTheWeek DaysOfWeek { get; set; }
		public short WeeksInterval { get; set; }
	}

	public class IdleTrigger : Trigger
	{
	}

	public abstract class Action
	{
	}

	public class ExecAction : Action
	{
		public ExecAction(string path, string arguments = null, string workingDirectory = null)
		{
			Path = path;
			Arguments = arguments;
			WorkingDirectory = workingDirectory;
		}

		public string Path { get; set; }
		public string Arguments { get; set; }
		public string WorkingDirectory { get; set; }
	}

	[JsonObject]
	public class TriggerCollection : IEnumerable<Trigger>
	{
		[JsonProperty]
		private List<Trigger> items = new List<Trigger>();

		public void Add(Trigger trigger) { items.Add(trigger); }
		public IEnumerator<Trigger> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
	}

	[JsonObject]
	public class ActionCollection : IEnumerable<Action>
	{
		[JsonProperty]
		private List<Action> items = new List<Action>();

		public void Add(Action action) { items.Add(action); }
		public IEnumerator<Action> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
	}

	public class RegistrationInfo
	{
		public string Author { get; set; }
		public string Description { get; set; }
	}

	public class TaskPrincipal
	{
		public string UserId { get; set; }
		public string GroupId { get; set; }
		public TaskLogonType LogonType { get; set; }
		public TaskRunLevel RunLevel { get; set; }
	}

	public class IdleSettings
	{
		public TimeSpan IdleDuration { get; set; } = TimeSpan.FromMinutes(10);
		public TimeSpan WaitTimeout { get; set; } = TimeSpan.FromHours(1);
		public bool RestartOnIdle { get; set; }
		public bool StopOnIdleEnd { get; set; } = true;
	}

	public class TaskSettings
	{
		public TaskInstancesPolicy MultipleInstances { get; set; } = TaskInstancesPolicy.IgnoreNew;
		public bool DisallowStartIfOnBatteries { get; set; } = true;
		public bool StopIfGoingOnBatteries { get; set; } = true;
		public bool WakeToRun { get; set; }
		public bool StartWhenAvailable { get; set; }
		public bool RunOnlyIfIdle { get; set; }
		public TimeSpan ExecutionTimeLimit { get; set; } = TimeSpan.FromDays(3);
		public IdleSettings IdleSettings { get; set; } = new IdleSettings();
	}

	public class TaskDefinition
	{
		public RegistrationInfo RegistrationInfo { get; set; } = new RegistrationInfo();
		public TaskPrincipal Principal { get; set; } = new TaskPrincipal();
		public TaskSettings Settings { get; set; } = new TaskSettings();
		public TriggerCollection Triggers { get; set; } = new TriggerCollection();
		public ActionCollection Actions { get; set; } = new ActionCollection();
	}

	public class Task
	{
		internal Task(string path, TaskDefinition definition)
		{
			Path = path;
			Definition = definition;
		}

		public string Path { get; }
		public TaskDefinition Definition { get; }
	}

	public class TaskFolder
	{
		public Task RegisterTaskDefinition(string path, TaskDefinition definition)
		{
			return RegisterTaskDefinition(path, definition, TaskCreation.CreateOrUpdate, null, null, TaskLogonType.S4U, null);
		}

		/// <summary>
		/// This stub writes the definition whatever createType, userId, password, logonType and
		/// sddl say. The real TaskFolder applies the credentials and logon type, and with
		/// TaskCreation.Create alone it fails when the task already exists.
		/// </summary>
		public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId, string password, TaskLogonType logonType, string sddl)
		{
			string file = TaskService.FileOf(path);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			File.WriteAllText(file, JsonConvert.SerializeObject(definition, TaskService.Json));
			return new Task(TaskService.Normalize(path), definition);
		}

		public void DeleteTask(string path, bool exceptionOnNotExists = true)
		{
			string file = TaskService.FileOf(path);
			if (File.Exists(file))
				File.Delete(file);
			else if (exceptionOnNotExists)
				throw new FileNotFoundException("No task " + path, path);
		}
	}

	public class TaskService : IDisposable
	{
		internal static string Store = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TaskScheduler", "Tasks");
		internal static JsonSerializerSettings Json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

		public TaskFolder RootFolder { get; } = new TaskFolder();

		public TaskDefinition NewTask()
		{
			return new TaskDefinition();
		}

		/// <summary>
		/// The task at this path, such as \Folder\Name, or null.
		/// </summary>
		public Task GetTask(string path)
		{
			string file = FileOf(path);
			return File.Exists(file) ? Load(file) : null;
		}

		/// <summary>
		/// The first task with this name, in the root folder or, when asked, in any folder.
		/// </summary>
		public Task FindTask(string name, bool searchAllFolders = true)
		{
			if (!Directory.Exists(Store))
				return null;
			return Directory.GetFiles(Store, "*.json", searchAllFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
				.Where(file => string.Equals(System.IO.Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
				.Select(Load).FirstOrDefault();
		}

		/// <summary>
		/// Empty here; the real TaskService releases its connection to the scheduler service.
		/// </summary>
		public void Dispose()
		{
		}

		internal static string Normalize(string path)
		{
			return @"\" + path.Trim('\\');
		}

		internal static string FileOf(string path)
		{
			string[] parts = Normalize(path).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
			return System.IO.Path.Combine(Store, System.IO.Path.Combine(parts)) + ".json";
		}

		private static Task Load(string file)
		{
			string relative = file.Substring(Store.Length, file.Length - Store.Length - ".json".Length);
			return new Task(Normalize(relative.Replace(System.IO.Path.DirectorySeparatorChar, '\\')), JsonConvert.DeserializeObject<TaskDefinition>(File.ReadAllText(file), Json));
		}
	}
}
