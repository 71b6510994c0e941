/*
 * Builds one shared Application Insights TelemetryClient on first access of Telemetry.Active and
 * configures the process-wide TelemetryConfiguration.Active around it. Set-up turns off diagnostic
 * heartbeats, installs a server channel, then chains adaptive sampling ahead of
 * ToolResultProcessor. It stamps version, session, machine and user identity on the client
 * context. MyTelemetryInitializer then runs for every telemetry item: it re-applies the telemetry
 * on/off entitlement, adds a short stack trace to exceptions, and adds product and environment
 * properties to the Heartbeat and Upgrade Progress events.
 */
using talnenia.Common;
using talnenia.Common.Settings;
using talnenia.Controller;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Microsoft.ApplicationInsights.Extensibility.Implementation.Tracing;
using Microsoft.ApplicationInsights.Metrics;
using Microsoft.ApplicationInsights.Metrics.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.Channel.Implementation;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace SMCommon
{
    public static class Telemetry
    {
        /// <summary>
        /// Lazy's default thread-safe mode runs CreateTelemetryClient once even with concurrent
        /// callers; if it throws, that exception is cached and rethrown on every later access.
        /// </summary>
        private static Lazy<TelemetryClient> cliClientHolder = new Lazy<TelemetryClient>(() => CreateTelemetryClient());
        public static TelemetryClient Active => cliClientHolder.Value;


        private static TelemetryClient CreateTelemetryClient()
        {
            // This is the shared global configuration, so the channel, sampling and initializer
            // set here also apply to anything else in the process that uses it.
            TelemetryConfiguration active = TelemetryConfiguration.Active;

            new DiagnosticsTelemetryModule() { IsHeartbeatEnabled = false }.Initialize(active); // will not start heartbeats


            ServerTelemetryChannel ch = new ServerTelemetryChannel();

            // The channel is initialized against the configuration before it becomes the active
            // channel.
            ch.Initialize(active);

            active.TelemetryChannel = ch;


            active.ConnectionString = "InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=https://westus2-2.in.applicationinsights.azure.com/;LiveEndpoint=https://westus2.livediagnostics.monitor.azure.com/";

          
            // Processors run in the order they are added, so sampling drops items before they
            // reach ToolResultProcessor. None of this takes effect until Build is called below.
            active.DefaultTelemetrySink.TelemetryProcessorChainBuilder.Use((next) =>
            {
                AdaptiveSamplingTelemetryProcessor sp = new AdaptiveSamplingTelemetryProcessor(
                    new SamplingPercentageEstimatorSettings()
                    {
                        MaxTelemetryItemsPerSecond = EntitlementController.MaxTelemetryItemsPerSecond, // configure the limit of how many telemetry items will be sent per second
                        SamplingPercentageDecreaseTimeout = TimeSpan.FromSeconds(2), // increasing the decrease timeout allows to react faster once current dropout is over
                        SamplingPercentageIncreaseTimeout = TimeSpan.FromSeconds(2),  // when that rate is not hit over this time period,increase the sampling rate
                        EvaluationInterval = TimeSpan.FromSeconds(1), // how often evaluation should occur (AI sdk default is every 15 seconds)
                    },
                    null,
                    next);

                // Only the listed telemetry types are sampled; other types pass through without
                // sampling.
                sp.IncludedTypes = EntitlementController.TelemetrySamplingTypes; // limit specific types you will sample

                return sp;
            }
            );

            // Build has to come after every Use call; a processor added after Build would not be
            // in the chain.
            active.DefaultTelemetrySink.TelemetryProcessorChainBuilder.Use((next) => new ToolResultProcessor(next)).Build();

            // adding tags ot telemetry.
            active.TelemetryInitializers.Add(new MyTelemetryInitializer());

            TelemetryClient cli = new TelemetryClient(active);

    

            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            cli.Context.Component.Version = versionInfo.FileVersion;
            // A new session id is generated each time the client is created, which is once per
            // process.
            cli.Context.Session.Id = System.Guid.NewGuid().ToString();
            cli.Context.Cloud.RoleInstance = Environment.MachineName;
            cli.Context.User.Id = Utils.GetMachineID(false);

            AppCommandLine cl = new AppCommandLine();
            cl.Validate(Environment.GetCommandLineArgs());

            // Reported as "True" when either Active Care flag appears on the process command line.
            cli.Context.GlobalProperties["IsActiveCare2"] = (cl.IsActiveCare2 || cl.IsActiveCare).ToString();

            return cli;
        }

        public class MyTelemetryInitializer : ITelemetryInitializer
        {
            public void Initialize(ITelemetry telemetry)
            {
          
                // Re-evaluated for each item, so a change to the entitlement is picked up by later
                // telemetry without rebuilding the client; the flag is global and applies to the
                // whole configuration.
                TelemetryConfiguration.Active.DisableTelemetry = !EntitlementController.EnableTelemetry;

                bool isEventWithProps = false;

                // some privacy ...
                if (telemetry is EventTelemetry eventTelemetry)
                {
                    // Only these two event names get the extra environment and product properties
                    // below.
                    isEventWithProps = (eventTelemetry.Name == "Heartbeat" || eventTelemetry.Name == "Upgrade Progress");
                }

                // additional context for exceptions
                if (telemetry is ExceptionTelemetry)
                {
                    // This captures the stack of the current call into the initializer, not the
                    // exception's own stack; the first 6 frames are skipped and file and line info
                    // is kept where available.
                    var lines = new StackTrace(6, true)
                               .ToString()
                               .Split(new[] { "\r\n", "\r", "\n" }
                               , StringSplitOptions.RemoveEmptyEntries); //let's skip by a frame... to skip the cstor and init

                    // At most five frames are kept, joined into one property value.
                    var firstLines = lines.Take(5); // take a few more just in case
                    telemetry.Context.GlobalProperties["Exception StackTrace"] = String.Join(Environment.NewLine, firstLines);
                }


                // props sending with non exceptions..
                if (isEventWithProps)
                {
                    Assembly assemb = Assembly.GetEntryAssembly();

                    AppCommandLine cl = new AppCommandLine();
                    cl.Validate(Environment.GetCommandLineArgs());

                    // Local time in 12-hour form with an AM/PM marker, for example 03/07/2024
                    // 02:05:09.123 PM.
                    telemetry.Context.GlobalProperties["Client.Timestamp"] = DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt");
                    // The first argument is the executable path and is skipped because the entry
                    // assembly path already stands in for it; the remaining arguments are
                    // tab-separated.
                    telemetry.Context.GlobalProperties["Product.Commandline"] = assemb.Location + "\t" + String.Join("\t", cl.Args.Skip(1));
                    telemetry.Context.GlobalProperties["Process.Is64BitProcess"] = Environment.Is64BitProcess.ToString();
                    telemetry.Context.GlobalProperties["Process.Elevated"] = talnenia.Controller.Utils.IsProcessElevated.ToString();
                    telemetry.Context.GlobalProperties["Controller.IsDebugLog"] = talnenia.Controller.Controller.IsDebugLog.ToString();

                    telemetry.Context.Device.OperatingSystem = Environment.OSVersion.ToString();

                    //Add entitlement props
                    Product prod = EntitlementController.ActiveProduct;

                    if (prod != null)
                    {
                        telemetry.Context.GlobalProperties["Product.ProductId"] = prod.ProductId;
                        telemetry.Context.GlobalProperties["Product.ProductName"] = prod.ProductName;
                        telemetry.Context.GlobalProperties["Product.EcommId"] = prod.ECommId;
                        telemetry.Context.GlobalProperties["Product.Email"] = prod.EmailAddress;
                        telemetry.Context.GlobalProperties["Product.Serial"] = prod.SerialNumber;
                        telemetry.Context.GlobalProperties["Product.Language"] = AppData.Language;
                        telemetry.Context.GlobalProperties["Product.SegmentId"] = prod.SegmentId.ToString();
                        // The expiry date is added only when the product has a serial number.
                        if (!String.IsNullOrEmpty(prod.SerialNumber))
                            telemetry.Context.GlobalProperties["Product.ExpDate"] = prod.ExpDateStr;

                        // not including DeviceIds
                    }
                }




            }
        }
    }
}
