using System;
using SMCommon.SystemEvents;

namespace MonitorProbe
{
    /// <summary>
    /// Prints the first report of MemoryEvents.NotifyMemoryChanges as "total free" and exits.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            MemoryEvents.NotifyMemoryChanges((sender, e) =>
            {
                var args = (MemoryEventArgs)e;
                Console.WriteLine(args.TotalMemory + " " + args.FreePhysicalMemory);
                Environment.Exit(0);
            });
        }
    }
}
