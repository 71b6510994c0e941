// Stand-in for the WMI service behind System.Management, which Mono does not implement. It answers
// "SELECT ... FROM Class" for the classes SMCommon's plain-text queries name (Win32_PhysicalMemory,
// Win32_LogicalDisk, Win32_OperatingSystem) from what this machine has, in WMI's units, and an event
// watcher polls its TargetInstance class every "within" until an instance meets the condition
// (ISA, =, <, joined by AND). A query it cannot read throws, as WMI does.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
	public class ManagementException : Exception
	{
		public ManagementException(string message) : base(message)
		{
		}
	}

	public class ManagementBaseObject
	{
		internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public object this[string propertyName]
		{
			get
			{
				object value;
				if (!Properties.TryGetValue(propertyName, out value))
					throw new ManagementException("Not found: " + propertyName);
				return value;
			}
		}
	}

	public class ManagementObject : ManagementBaseObject
	{
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private readonly List<ManagementObject> objects;

		internal ManagementObjectCollection(List<ManagementObject> objects)
		{
			this.objects = objects;
		}

		public IEnumerator GetEnumerator()
		{
			return objects.GetEnumerator();
		}
	}

	public class ObjectQuery
	{
		public ObjectQuery(string queryString)
		{
			QueryString = queryString;
		}

		public string QueryString { get; }
	}

	public class EventQuery : ObjectQuery
	{
		public EventQuery(string queryString) : base(queryString)
		{
		}
	}

	public class WqlEventQuery : EventQuery
	{
		public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition)
			: base("SELECT * FROM " + eventClassName + " WITHIN " + withinInterval.TotalSeconds + " WHERE " + condition)
		{
			WithinInterval = withinInterval;
			Condition = condition;
		}

		public TimeSpan WithinInterval { get; }
		public string Condition { get; }
	}

	public class ManagementObjectSearcher : IDisposable
	{
		private readonly ObjectQuery query;

		public ManagementObjectSearcher(string queryString) : this(new ObjectQuery(queryString))
		{
		}

		public ManagementObjectSearcher(string scope, string queryString) : this(new ObjectQuery(queryString))
		{
		}

		public ManagementObjectSearcher(ObjectQuery query)
		{
			this.query = query;
		}

		public ManagementObjectCollection Get()
		{
			Match select = Regex.Match(query.QueryString, @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
			if (!select.Success)
				throw new ManagementException("Invalid query: " + query.QueryString);
			return new ManagementObjectCollection(WmiClasses.Instances(select.Groups[1].Value));
		}

		public void Dispose()
		{
		}
	}

	public class ManagementEventWatcher
	{
		private volatile bool stopped;

		public EventQuery Query { get; set; }

		/// <summary>
		/// Blocks until an instance of the TargetInstance class meets the condition, checking every
		/// WithinInterval, and returns the event with that instance as TargetInstance.
		/// </summary>
		public ManagementBaseObject WaitForNextEvent()
		{
			var query = Query as WqlEventQuery;
			if (query == null)
				throw new ManagementException("Invalid query");
			string[] clauses = Regex.Split(query.Condition, @"\s+AND\s+", RegexOptions.IgnoreCase);
			Match isa = Regex.Match(clauses[0], @"^\s*TargetInstance\s+ISA\s+'(\w+)'\s*$", RegexOptions.IgnoreCase);
			if (!isa.Success)
				throw new ManagementException("Invalid query: " + query.Condition);

			while (!stopped)
			{
				ManagementObject instance = WmiClasses.Instances(isa.Groups[1].Value)
					.FirstOrDefault(candidate => clauses.Skip(1).All(clause => Meets(candidate, clause)));
				if (instance != null)
				{
					var found = new ManagementBaseObject();
					found.Properties["TargetInstance"] = instance;
					return found;
				}
				Thread.Sleep(query.WithinInterval);
			}
			throw new ManagementException("Stopped");
		}

		public void Stop()
		{
			stopped = true;
		}

		private static bool Meets(ManagementObject instance, string clause)
		{
			Match comparison = Regex.Match(clause, @"^\s*TargetInstance\.(\w+)\s*(=|<)\s*(?:'([^']*)'|(\S+))\s*$");
			if (!comparison.Success)
				throw new ManagementException("Invalid query: " + clause);
			object value = instance[comparison.Groups[1].Value];
			if (comparison.Groups[3].Success)
				return comparison.Groups[2].Value == "=" && string.Equals(Convert.ToString(value), comparison.Groups[3].Value, StringComparison.OrdinalIgnoreCase);

			decimal left = Convert.ToDecimal(value), right = decimal.Parse(comparison.Groups[4].Value, CultureInfo.InvariantCulture);
			return comparison.Groups[2].Value == "=" ? left == right : left < right;
		}
	}

	/// <summary>
	/// The instances of each class this stand-in knows, read from the machine on every query.
	/// </summary>
	internal static class WmiClasses
	{
		internal static List<ManagementObject> Instances(string className)
		{
			switch (className.ToLowerInvariant())
			{
				case "win32_physicalmemory":
					return new List<ManagementObject> { Create("Capacity", MemInfoKilobytes("MemTotal") * 1024) };
				case "win32_operatingsystem":
					return new List<ManagementObject> { Create("FreePhysicalMemory", MemInfoKilobytes("MemAvailable")) };
				case "win32_logicaldisk":
					return DriveInfo.GetDrives().Where(drive => drive.IsReady).Select(drive =>
					{
						var disk = Create("DeviceID", drive.Name.TrimEnd('\\'));
						disk.Properties["DriveType"] = WmiDriveType(drive.DriveType);
						disk.Properties["FreeSpace"] = (ulong)drive.TotalFreeSpace;
						return disk;
					}).ToList();
				default:
					throw new ManagementException("Invalid class: " + className);
			}
		}

		private static ManagementObject Create(string name, object value)
		{
			var instance = new ManagementObject();
			instance.Properties[name] = value;
			return instance;
		}

		/// <summary>
		/// A value of /proc/meminfo, which gives kilobytes.
		/// </summary>
		private static ulong MemInfoKilobytes(string name)
		{
			string line = File.ReadLines("/proc/meminfo").First(entry => entry.StartsWith(name + ":", StringComparison.Ordinal));
			return ulong.Parse(line.Substring(name.Length + 1).Trim().Split(' ')[0], CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Win32_LogicalDisk.DriveType: 2 removable, 3 local disk, 4 network, 5 compact disc, 6 RAM disk.
		/// </summary>
		private static uint WmiDriveType(DriveType type)
		{
			switch (type)
			{
				case DriveType.Removable: return 2;
				case DriveType.Fixed: return 3;
				case DriveType.Network: return 4;
				case DriveType.CDRom: return 5;
				case DriveType.Ram: return 6;
				default: return 0;
			}
		}
	}
}
