/*
 * Watches free physical memory through WMI and reports to a callback when it falls below 15% of
 * the installed capacity. NotifyMemoryChanges first sums the module capacities. It then blocks
 * forever in a loop that waits for a matching change, reports it and sleeps an hour, so it needs
 * its own thread. The total, the threshold and the last reading are kept in static fields.
 */
using System;
using System.Management;
using System.Threading;
using talnenia.Common;
using Microsoft.Practices.Prism.Logging;

namespace SMCommon.SystemEvents
{
	public class MemoryEventArgs : EventArgs
	{
		public MemoryEventArgs()
		{
		}

		public ulong TotalMemory
		{
			get	{ return _totalMemory; }
			set { _totalMemory = value; }
		}

		public ulong FreePhysicalMemory
		{
			get { return _freePhysicalMemory; }
			set { _freePhysicalMemory = value; }
		}

		private ulong		_totalMemory		 = 0;
		private ulong		_freePhysicalMemory = 0;
	}

	public class MemoryEvents
	{
		public MemoryEvents()
		{
		}

		/// <summary>
		/// Adds up the Capacity of every installed memory module. If the WMI query throws, it logs
		/// the exception and returns the sum reached so far, which is 0 when nothing was read.
		/// </summary>
		private static ulong GetTotalMemory()
		{
			ulong	 totalRAM = 0;
			try
			{
				ManagementObjectSearcher	 searcher = new
					ManagementObjectSearcher(
						@"SELECT Capacity FROM Win32_PhysicalMemory");

				foreach (ManagementObject item in searcher.Get())
				{
					totalRAM += (ulong)item["Capacity"];
				}
			}
			catch (Exception e)
			{
				Logging.Log(@"GetTotalMemory() exception", e, Category.Exception, Priority.Medium, false);
			}
			return totalRAM;
		}

		public static void NotifyMemoryChanges(SystemEventHandler callback)
		{
			_callback = callback;
			_totalMemory = GetTotalMemory();
			// The threshold is 15% of the summed capacity, in kilobytes as FreePhysicalMemory is,
			// for example 16,000,000,000 bytes gives 2,343,750.
			_lowSpaceSetting = Convert.ToUInt64(_totalMemory * 0.15 / 1024);
			WqlEventQuery	 q = new
				WqlEventQuery("__InstanceModificationEvent", new TimeSpan(0, 0, 1),
							  string.Format(@"TargetInstance ISA 'Win32_OperatingSystem' AND TargetInstance.FreePhysicalMemory < {0}", _lowSpaceSetting));
			while (true)
			{
				ManagementEventWatcher watcher = new ManagementEventWatcher();
				watcher.Query = q;
				ManagementBaseObject e = watcher.WaitForNextEvent();
				watcher.Stop();
				// FreePhysicalMemory is in kilobytes, the same unit as the threshold in the query.
				_freePhysicalMemory = Convert.ToUInt64((((ManagementBaseObject)(e["TargetInstance"]))["FreePhysicalMemory"]));

				if (_callback != null)
				{
					MemoryEventArgs	 args = new MemoryEventArgs();
					args.TotalMemory		= _totalMemory;
					args.FreePhysicalMemory = _freePhysicalMemory;
					_callback(null, args);
				}

				// A one-hour pause, so there is at most one report per hour.
				Thread.Sleep(3600000);
			}
		}

		private static SystemEventHandler    _callback = null;
		private static ulong	 _totalMemory = 0;
		private static ulong	 _lowSpaceSetting = 0;
		private static ulong	 _freePhysicalMemory = 0;
	}
}
