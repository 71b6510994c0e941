using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using SMCommon;
using SMCommon.SystemEvents;

namespace TrayProbe
{
    /// <summary>
    /// "memory": prints the first report of MemoryEvents.NotifyMemoryChanges as "total free" and exits.
    /// "ping prefix": prints each host that PingUtils.Ping reports, then "finished".
    /// "telemetry Name[=Result] ...": tracks those events with Telemetry.Active and prints each one
    /// that reaches the end of its chain as "Name ProductId", sending nothing.
    /// </summary>
    public static class Program
    {
        private class PrintingChannel : ITelemetryChannel
        {
            public bool? DeveloperMode { get; set; }
            public string EndpointAddress { get; set; }
            public void Flush() { }
            public void Dispose() { }

            public void Send(ITelemetry item)
            {
                string productId;
                item.Context.GlobalProperties.TryGetValue("Product.ProductId", out productId);
                Console.WriteLine(((EventTelemetry)item).Name + " " + (productId ?? "-"));
            }
        }

        public static void Main(string[] args)
        {
            if (args[0] == "memory")
            {
                MemoryEvents.NotifyMemoryChanges((sender, e) =>
                {
                    var memory = (MemoryEventArgs)e;
                    Console.WriteLine(memory.TotalMemory + " " + memory.FreePhysicalMemory);
                    Environment.Exit(0);
                });
            }

            if (args[0] == "ping")
            {
                PingUtils.OnLANHostFound += host => Console.WriteLine(host);
                PingUtils.OnLANHostScanFinished += () => Console.WriteLine("finished");
                PingUtils.Ping(args[1]);
                return;
            }

            var client = Telemetry.Active;
            client.TelemetryConfiguration.TelemetryChannel = new PrintingChannel();
            for (int index = 1; index < args.Length; index++)
            {
                string[] parts = args[index].Split('=');
                client.TrackEvent(parts[0], parts.Length > 1 ? new Dictionary<string, string> { { "Result", parts[1] } } : null);
            }
        }
    }
}
