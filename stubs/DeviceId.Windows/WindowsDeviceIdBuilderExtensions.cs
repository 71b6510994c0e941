// Stand-in for the Windows components of DeviceId (processor id, motherboard serial, system drive
// serial, system UUID, registry value), which the served DeviceId 6.11 lacks. Each reads what this
// machine really has, through DeviceIdBuilder.AddComponent, and throws when the machine does not
// expose it, so that the caller leaves that component out.
using System;
using System.IO;
using System.Linq;
using DeviceId.Components;
using Microsoft.Win32;

namespace DeviceId
{
	public static class WindowsDeviceIdBuilderExtensions
	{
		public static DeviceIdBuilder AddProcessorId(this DeviceIdBuilder builder)
		{
			// The identifying fields of the first processor, as CPUID reports them.
			var fields = new[] { "vendor_id", "cpu family", "model", "stepping" };
			var values = File.ReadLines("/proc/cpuinfo")
				.TakeWhile(line => line.Trim().Length > 0)
				.Select(line => line.Split(new[] { ':' }, 2))
				.Where(parts => parts.Length == 2 && fields.Contains(parts[0].Trim()))
				.Select(parts => parts[1].Trim())
				.ToArray();
			if (values.Length == 0)
				throw new InvalidOperationException("No processor id on this machine.");
			return builder.AddComponent("ProcessorId", new DeviceIdComponent(string.Join(":", values)));
		}

		public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder)
		{
			return builder.AddComponent("MotherboardSerialNumber", new DeviceIdComponent(ReadRequired("/sys/class/dmi/id/board_serial")));
		}

		public static DeviceIdBuilder AddSystemUUID(this DeviceIdBuilder builder)
		{
			return builder.AddComponent("SystemUUID", new DeviceIdComponent(ReadRequired("/sys/class/dmi/id/product_uuid")));
		}

		public static DeviceIdBuilder AddSystemDriveSerialNumber(this DeviceIdBuilder builder)
		{
			// The disk that holds the root file system, e.g. /dev/vda1 is on /sys/block/vda.
			var device = File.ReadLines("/proc/mounts")
				.Select(line => line.Split(' '))
				.First(parts => parts.Length > 1 && parts[1] == "/")[0];
			var name = Path.GetFileName(device);
			var disk = Directory.GetDirectories("/sys/block").Select(Path.GetFileName)
				.First(block => name.StartsWith(block, StringComparison.Ordinal));
			return builder.AddComponent("SystemDriveSerialNumber", new DeviceIdComponent(ReadRequired(Path.Combine("/sys/block", disk, "serial"))));
		}

		public static DeviceIdBuilder AddRegistryValue(this DeviceIdBuilder builder, string name, string key, string valueName)
		{
			return builder.AddComponent(name, new DeviceIdComponent(() => Registry.GetValue(key, valueName, null)?.ToString()));
		}

		private static string ReadRequired(string path)
		{
			var value = File.ReadAllText(path).Trim();
			if (value.Length == 0)
				throw new InvalidOperationException(path + " is empty.");
			return value;
		}
	}
}
