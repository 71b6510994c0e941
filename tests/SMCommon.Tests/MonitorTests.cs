/*
 * Drives the disk, memory and Wi-Fi monitors on a Linux test machine with root rights, through
 * shell commands run by TestMachine. A loop-mounted ext4 image serves as the system drive, a
 * bind-mounted meminfo file feeds a probe process, and added and removed loopback addresses,
 * together with NETSH_WLAN_* variables, produce network changes. The disk and Wi-Fi tests undo
 * their mounts, drive setting or variables in finally blocks, and every wait uses a
 * ManualResetEventSlim or a command with a timeout instead of a fixed sleep.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SMCommon.SystemEvents;
using talnenia.Common;
using Xunit;

namespace SMCommon.Tests
{
    public class MonitorTests
    {
        [Fact]
        public void NotifyDiskChanges_ReportsTheSystemDiskOnceItsFreeSpaceIsUnder12Percent()
        {
            // A small ext4 disk kept in a tmpfs, so that filling it fills no real disk.
            const string tmpfs = "/tmp/talnenia-disk-tmpfs", disk = "/tmp/talnenia-disk";
            string systemDrive = SMConstants.SystemDrive;
            // An 8 MB tmpfs holds a 4 MB image that is formatted as ext4 and loop-mounted at the
            // disk path, so filling the disk fills only memory-backed space that the tmpfs can
            // always hold.
            TestMachine.Run($"mkdir -p {tmpfs} {disk} && mount -t tmpfs -o size=8m tmpfs {tmpfs} && dd if=/dev/zero of={tmpfs}/disk.img bs=1M count=4 2>/dev/null && mkfs.ext4 -q {tmpfs}/disk.img && mount -o loop {tmpfs}/disk.img {disk}");
            try
            {
                SMConstants.SystemDrive = disk;
                DiskEventArgs reported = null;
                var called = new ManualResetEventSlim();
                new Thread(() => DiskEvents.NotifyDiskChanges((sender, e) => { reported = (DiskEventArgs)e; called.Set(); })) { IsBackground = true }.Start();
                Assert.False(called.Wait(2500));

                DriveInfo drive = DriveInfo.GetDrives().Single(candidate => candidate.Name == disk);
                // Fills the disk until free space is 1/20 of its size, 5%, which is below the 12%
                // threshold; for example, with 4,000,000 bytes total and 3,600,000 free, fill is
                // 3,600,000 − 200,000 = 3,400,000 bytes.
                long fill = drive.TotalFreeSpace - drive.TotalSize / 20;
                using (var file = File.Create(Path.Combine(disk, "fill")))
                {
                    var block = new byte[65536];
                    // Writes 64 KiB blocks, the last one trimmed to the remainder, so exactly fill
                    // bytes are written.
                    for (long written = 0; written < fill; written += block.Length)
                        file.Write(block, 0, (int)Math.Min(block.Length, fill - written));
                }

                Assert.True(called.Wait(10000));
                Assert.Equal((ulong)drive.TotalSize, reported.SystemDiskSize);
                Assert.InRange(reported.SystemDiskFreeSpace, 1UL, (ulong)(drive.TotalSize * 0.12));
            }
            finally
            {
                SMConstants.SystemDrive = systemDrive;
                // Unmounts the loop disk before the tmpfs that holds its image, because the image
                // stays busy while it is mounted.
                TestMachine.Run($"umount {disk}; umount {tmpfs}", false);
            }
        }

        [Fact]
        public void NotifyMemoryChanges_ReportsOnlyWhenFreeMemoryIsUnder15Percent()
        {
            // The monitor runs in a process of its own whose /proc/meminfo says what the test wants.
            string probe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ActiveCareTrayApp.exe");
            string meminfo = Path.GetTempFileName();
            Func<int, string> runProbe = availableKilobytes =>
            {
                // MemTotal is 1,000,000 kB: 200,000 kB available is 20%, above 15%, so the probe
                // prints nothing, while 100,000 kB is 10%, so it prints the total in bytes
                // (1,000,000 × 1024) and the free kB.
                File.WriteAllText(meminfo, $"MemTotal:        1000000 kB\nMemFree:          {availableKilobytes} kB\nMemAvailable:    {availableKilobytes} kB\n");
                // unshare -m gives the probe a private mount namespace, so the bind mount over
                // /proc/meminfo affects it alone; timeout 5 bounds how long it runs.
                return TestMachine.Run($"timeout 5 unshare -m sh -c 'mount --bind {meminfo} /proc/meminfo && exec mono {probe} memory'", false).Trim();
            };

            Assert.Equal("", runProbe(200000));
            Assert.Equal("1024000000 100000", runProbe(100000));
            File.Delete(meminfo);
        }

        private static string NewestToasterShown(DateTime since)
        {
            // The helper writes its display date after its event, so the log, which another process
            // must not be writing while it is read, is read once the helper has done both.
            for (int tries = 0; tries < 50 && CommonUtil.ReadLastToasterDisplayDateTime() < since; tries++)
                Thread.Sleep(200);
            // Gives null when no toaster event has been logged.
            return CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.TOASTER_SHOW)?.Message;
        }

        [Fact]
        public void NotifyOpenWifiConnection_AlertsOnAnAddressChangeOnlyWhileConnected()
        {
            TestMachine.UseStubsOnPath();
            // Counted first, so the assertions compare against events already logged by earlier
            // runs.
            int alerts = TestMachine.EventCount((long)MessagesIds.SM_UNSECURE_NETWORK_CONNECT);
            var called = new ManualResetEventSlim();
            NetworkEvents.NotifyOpenWifiConnection((sender, e) => called.Set());
            try
            {
                // A /32 address on the loopback interface is a change of its own to Mono's watcher.
                Environment.SetEnvironmentVariable("NETSH_WLAN_STATE", "disconnected");
                TestMachine.Run("ip addr add 127.0.0.77/32 dev lo && ip addr del 127.0.0.77/32 dev lo");
                Assert.False(called.Wait(3000));
                Assert.Equal(alerts, TestMachine.EventCount((long)MessagesIds.SM_UNSECURE_NETWORK_CONNECT));

                // A secured network is no alert.
                Environment.SetEnvironmentVariable("NETSH_WLAN_STATE", "connected");
                Environment.SetEnvironmentVariable("NETSH_WLAN_AUTH", "WPA2-Personal");
                TestMachine.Run("ip addr add 127.0.0.79/32 dev lo && ip addr del 127.0.0.79/32 dev lo");
                Assert.False(called.Wait(3000));
                Assert.Equal(alerts, TestMachine.EventCount((long)MessagesIds.SM_UNSECURE_NETWORK_CONNECT));

                // With the auth variable cleared, the network is reported as open; the SSID
                // appears lower-cased in the alert text checked below.
                Environment.SetEnvironmentVariable("NETSH_WLAN_AUTH", null);
                Environment.SetEnvironmentVariable("NETSH_WLAN_SSID", "CoffeeShop-Guest");
                // Taken before the address change, so NewestToasterShown waits for a display date
                // later than this moment.
                DateTime since = DateTime.Now;
                TestMachine.Run("ip addr add 127.0.0.78/32 dev lo && ip addr del 127.0.0.78/32 dev lo");
                Assert.True(called.Wait(10000));
                Assert.Equal("9603:9603", NewestToasterShown(since));
                Assert.Equal(alerts + 1, TestMachine.EventCount((long)MessagesIds.SM_UNSECURE_NETWORK_CONNECT));
                Assert.Contains("Possible Suspicious Wi-Fi Access Detected - coffeeshop-guest\"", CommonUtilEventsHelper.GetMostRecentEventLogEntry((long)MessagesIds.SM_UNSECURE_NETWORK_CONNECT).Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NETSH_WLAN_STATE", null);
                Environment.SetEnvironmentVariable("NETSH_WLAN_SSID", null);
                Environment.SetEnvironmentVariable("NETSH_WLAN_AUTH", null);
            }
        }
    }
}
