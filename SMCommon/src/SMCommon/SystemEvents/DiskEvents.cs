/*
 * Watches the system drive's free space through WMI and reports to a callback once it falls below
 * 12% of the drive's total size. NotifyDiskChanges blocks forever in its loop, so it needs its own
 * thread. Each report carries the drive size and the current free bytes in a DiskEventArgs.
 */
using System;
using System.IO;
using System.Management;
using System.Threading;

namespace SMCommon.SystemEvents
{
	public class DiskEventArgs : EventArgs
	{
		public DiskEventArgs()
		{
		}

		public ulong SystemDiskSize
		{
			get	{ return _systemDiskSize; }
			set { _systemDiskSize = value; }
		}

		public ulong SystemDiskFreeSpace
		{
			get { return _systemDiskFreeSpace; }
			set { _systemDiskFreeSpace = value; }
		}

		private ulong		_systemDiskSize		 = 0;
		private ulong		_systemDiskFreeSpace = 0;
	}

	public class DiskEvents
	{
		public DiskEvents()
		{
		}

		public static void NotifyDiskChanges(SystemEventHandler callback)
		{
			long	 systemDriveSize = 0;
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				if (drive.Name.TrimEnd('\\') == SMConstants.SystemDrive)
				{
					systemDriveSize = drive.TotalSize;
					break;
				}
			}
			// For a 500,000,000,000-byte drive the threshold is 60,000,000,000 bytes. If no drive
			// name matched SMConstants.SystemDrive, the size and the threshold both stay 0.
			ulong	 lowSpaceSetting = Convert.ToUInt64(systemDriveSize * 0.12);
			_callback = callback;
			WqlEventQuery	 q = new
				WqlEventQuery("__InstanceModificationEvent", new TimeSpan(0, 0, 1),
							  string.Format(@"TargetInstance ISA 'Win32_LogicalDisk' AND TargetInstance.DriveType = 3 AND TargetInstance.DeviceID = '" +
							  SMConstants.SystemDrive
							  + "' AND TargetInstance.FreeSpace < {0}", lowSpaceSetting));
			while (true)
			{
				ManagementEventWatcher watcher = new ManagementEventWatcher();
				watcher.Query = q;
				// Blocks until WMI, polling every second, sees a modification that matches the
				// query.
				ManagementBaseObject e = watcher.WaitForNextEvent();
				watcher.Stop();

				DiskEventArgs	 args = new DiskEventArgs();
				args.SystemDiskSize		= (ulong)systemDriveSize;
				args.SystemDiskFreeSpace = System.Convert.ToUInt64((((ManagementBaseObject)(e["TargetInstance"]))["FreeSpace"]));
				_callback?.Invoke(null, args);

				// Sleeps one hour after each report, so there is at most one callback per hour.
				Thread.Sleep(3600000);
			}
		}

		private static SystemEventHandler    _callback = null;
	}
}
