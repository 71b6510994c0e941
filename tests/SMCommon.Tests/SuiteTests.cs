/*
 * End-to-end tests that run the tray app executable under mono through TestMachine.Run, passing a
 * subcommand and its arguments and splitting its output into lines, plus in-process tests of
 * SyncObject signalling. The ping test builds an isolated network with only three reachable
 * loopback addresses; the telemetry test sets the product id and EnableTelemetry entitlements and
 * clears them in a finally block so a failure cannot leave them set. The SyncObject test covers
 * local and global modes and restarting a listener after Stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using talnenia.Common;
using talnenia.Controller;
using Xunit;

namespace SMCommon.Tests
{
    public class SuiteTests
    {
        [Fact]
        public void Ping_ReportsTheLoopbackHostsThatAnswerAndThenFinishes()
        {
            // In a network namespace of its own, only 127.0.0.1, .7 and .9 answer; its own hosts file
            // names every 127.0.0.N, because Mono's Ping looks the address up, and no DNS is asked.
            string probe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ActiveCareTrayApp.exe");
            // Every 127.0.0.N from 1 to 255 gets a name, so each address the probe tries can be
            // found without DNS.
            string hosts = Path.GetTempFileName();
            File.WriteAllLines(hosts, Enumerable.Range(1, 255).Select(host => "127.0.0." + host + " host-" + host));

            string output = TestMachine.Run("unshare -n -m sh -c 'ip link set lo up && ip addr del 127.0.0.1/8 dev lo && ip addr add 127.0.0.1/32 dev lo"
                + " && ip addr add 127.0.0.7/32 dev lo && ip addr add 127.0.0.9/32 dev lo && mount --bind " + hosts + " /etc/hosts"
                + " && mount --bind /dev/null /etc/resolv.conf && exec mono " + probe + " ping 127.0.0.'");
            File.Delete(hosts);

            var lines = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // "finished" must come after every host line; the hosts themselves may arrive in any
            // order, so they are sorted before comparing.
            Assert.Equal("finished", lines.Last());
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.7", "127.0.0.9" }, lines.Take(lines.Length - 1).OrderBy(host => host));
        }

        [Fact]
        public void Telemetry_InTheTrayAddsProductPropertiesDropsToolResultsAndFollowsTheEntitlementFlag()
        {
            string probe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ActiveCareTrayApp.exe");
            TestStore.SetEntitlement(EntConst.Ent_ProductId, ApplicationConstants.SMUDProductId);
            try
            {
                TestStore.SetEntitlement("EnableTelemetry", 1);
                // From arguments Heartbeat, Started, ToolResults=1, Upgrade Progress,
                // ToolResults=3, ToolResults=2 the output has four lines: Heartbeat and Upgrade
                // Progress gain the product id, Started gets "-", and the three ToolResults
                // collapse into one line that comes last.
                Assert.Equal(new[] { "Heartbeat " + ApplicationConstants.SMUDProductId, "Started -", "Upgrade Progress " + ApplicationConstants.SMUDProductId, "ToolResults -" },
                    TestMachine.Run($"mono {probe} telemetry Heartbeat Started ToolResults=1 'Upgrade Progress' ToolResults=3 ToolResults=2").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));

                // With the flag at 0, Started is still printed but Heartbeat is not.
                TestStore.SetEntitlement("EnableTelemetry", 0);
                Assert.Equal("Started -", TestMachine.Run($"mono {probe} telemetry Started Heartbeat").Trim());
            }
            finally
            {
                TestStore.SetEntitlement(EntConst.Ent_ProductId, null);
                TestStore.SetEntitlement("EnableTelemetry", null);
            }
        }

        [Fact]
        public void SyncObject_LocalTellsTheCallerAndGlobalTellsOnlyTheOtherObjects()
        {
            // In local mode Trigger runs the object's own handler before returning, so the count
            // is 1 at once, and no listener is running.
            var local = new SyncObject("talnenia-test-local", SyncObject.SyncModeType.Local);
            int localTold = 0;
            local.Triggered += () => localTold++;
            local.Trigger();
            Assert.Equal(1, localTold);
            Assert.False(local.Started);

            // Two global objects with one name share a signal; the asserts show a Trigger reaches
            // the other object but never the sender, whose event stays unset for 500 ms.
            var first = new SyncObject("talnenia-test-global", SyncObject.SyncModeType.Global);
            var second = new SyncObject("talnenia-test-global", SyncObject.SyncModeType.Global);
            var firstTold = new ManualResetEventSlim();
            var secondTold = new ManualResetEventSlim();
            first.Triggered += () => firstTold.Set();
            second.Triggered += () => secondTold.Set();
            // Under Mono a listener can miss a signal that another listener has already reset, so
            // the trigger is repeated until the other object is told.
            Thread.Sleep(300);
            for (int tries = 0; tries < 10 && !secondTold.IsSet; tries++)
            {
                first.Trigger();
                secondTold.Wait(500);
            }

            Assert.True(secondTold.IsSet);
            Assert.False(firstTold.Wait(500));

            first.Stop();
            second.Stop();
            // Stop does not take effect at once, so Started is polled for up to five seconds.
            for (int tries = 0; tries < 50 && (first.Started || second.Started); tries++)
                Thread.Sleep(100);
            Assert.False(first.Started);
            Assert.False(second.Started);

            // Started again after a Stop, the listener waits for signals once more.
            secondTold.Reset();
            // Start returns true here, and the trigger loop repeats the wait because the listener
            // needs time to begin waiting again.
            Assert.True(second.Start());
            Thread.Sleep(300);
            for (int tries = 0; tries < 10 && !secondTold.IsSet; tries++)
            {
                first.Trigger();
                secondTold.Wait(500);
            }
            Assert.True(secondTold.IsSet);
            Assert.True(second.Started);
            second.Stop();
        }
    }
}
