/*
 * Prints the machine id, runs the toaster processor once and reports its queue length, then
 * registers handlers on the disk, memory, Wi-Fi and LAN-host monitors. The disk and memory
 * notifiers each run on a background thread of their own, while the two network notifiers are
 * called directly on the main thread. Every thread started here is a background thread, so
 * pressing Enter ends Main, and with it the process and all monitoring.
 */
using System;
using System.Threading;
using SMCommon.EventToasters;
using SMCommon.SystemEvents;
using talnenia.Controller;

namespace Example
{
    /// <summary>
    /// Reads the machine id, processes the toasters once, then prints what the disk, memory, Wi-Fi
    /// and LAN-host monitors report until Enter.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("Machine id: " + Utils.GetMachineID(true));

            EToasterProcessor.Instance.ProcessToasters();
            Console.WriteLine("Toasters processed; " + EToasterProcessor.Instance.TestGetQueuedToasterCount() + " waiting in the queue");

            Start(() => DiskEvents.NotifyDiskChanges((sender, e) =>
            {
                // Handlers receive a plain EventArgs, so each one casts it to its monitor's own
                // args type; any other type would throw InvalidCastException.
                var disk = (DiskEventArgs)e;
                Console.WriteLine("Low disk space: " + disk.SystemDiskFreeSpace + " of " + disk.SystemDiskSize + " bytes free");
            }));
            Start(() => MemoryEvents.NotifyMemoryChanges((sender, e) =>
            {
                var memory = (MemoryEventArgs)e;
                Console.WriteLine("Low memory: " + memory.FreePhysicalMemory + " KB free of " + memory.TotalMemory + " bytes");
            }));
            // These two calls run on the main thread, unlike the two above, so they must return
            // once their handlers are registered, or the Enter prompt below would never be
            // reached.
            NetworkEvents.NotifyOpenWifiConnection((sender, e) => Console.WriteLine("Connected to an open Wi-Fi network"));
            NetworkEvents.NotifyNetworkHostChanges((sender, e) =>
            {
                var host = (NetworkEventArgs)e;
                Console.WriteLine("New LAN host: " + host.NewLANHost + " (" + host.Hostname + ")");
            });

            Console.WriteLine("Monitoring; press Enter to stop.");
            Console.ReadLine();
        }

        /// <summary>
        /// A background thread does not keep the process alive once Main returns.
        /// </summary>
        private static void Start(ThreadStart monitor)
        {
            new Thread(monitor) { IsBackground = true }.Start();
        }
    }
}
