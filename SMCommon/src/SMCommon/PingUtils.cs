/*
 * Scans a network prefix for live hosts by sending one ICMP echo to each host number from 1 to 255
 * at the same time, and reports each reply through static events. Ping builds a fresh batch of
 * Ping objects, starts one asynchronous send per object and counts the sends. It then blocks in a
 * spin loop until OnPingCompleted has counted every send back down, and DisposePingers releases
 * the batch and signals the end. All state is static and shared: the list is guarded by
 * pingersLock and the pending count by pendingLock.
 */
namespace SMCommon
{
    using talnenia.Common;
    using Microsoft.Practices.Prism.Logging;
    using System;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Text;
    using System.Threading;

    public class PingUtils
    {
        public static event LANHostFoundDelegate OnLANHostFound;

        public static event LANHostFinishedDelegate OnLANHostScanFinished;

        /// <summary>
        /// Sets the number of Ping objects per scan, and so the highest host number tried; it is
        /// also passed as the TTL in PingOptions.
        /// </summary>
        private static int hostCount = 255;
        private static List<Ping> pingers = new List<Ping>();
        private static int pendingPings = 0;
        /// <summary>
        /// Per-send timeout in milliseconds, handed to SendAsync.
        /// </summary>
        private static int pingTimeout = 550;
        private static object pendingLock = new object();
        private static object pingersLock = new object();
        private static string currentAddress;

        public static void Ping(string baseIP)
        {
            CreatePingers(hostCount);
            PingOptions pingOptions = new PingOptions(hostCount, true);
            byte[] buffer = new ASCIIEncoding().GetBytes(A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x801));
            SpinWait spinWait = default(SpinWait);
            int i = 1;
            try
            {
                lock (pingersLock)
                {
                    foreach (Ping ping in pingers)
                    {
                        // The host number is appended as text, so baseIP must end with its
                        // separator; with i running from 1 to 255, a prefix ending in a dot yields
                        // one address for each last octet from .1 to .255.
                        currentAddress = baseIP + i.ToString();
                        try
                        {
                            ping.SendAsync(currentAddress, pingTimeout, buffer, pingOptions, null);
                            // A send is counted only after SendAsync returns without throwing, so
                            // a send that fails at once never holds up the wait below.
                            lock (pendingLock)
                            {
                                pendingPings++;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        i++;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Busy-waits on the calling thread until every counted send has completed, whether by
            // reply, timeout or error.
            while (pendingPings > 0)
            {
                spinWait.SpinOnce();
            }
            DisposePingers();
        }

        private static void CreatePingers(int count)
        {
            lock (pingersLock)
            {
                for (int i = 1; i <= count; i++)
                {
                    Ping ping = new Ping();
                    ping.PingCompleted += new PingCompletedEventHandler(OnPingCompleted);
                    pingers.Add(ping);
                }
            }
        }

        /// <summary>
        /// Decrements for every completion, including timeouts and failures, so the wait in Ping
        /// can finish. A found host is reported before the decrement, so before the scan finishes.
        /// </summary>
        private static void OnPingCompleted(object sender, PingCompletedEventArgs e)
        {
            if ((e.Reply?.Status ?? IPStatus.Unknown) == IPStatus.Success)
            {
                string str = string.Empty;
                // A reply whose TTL is exactly 0x80 gets a fixed prefix from the string table in
                // front of its address; any other reply is reported as the bare address.
                if (e.Reply.Options.Ttl == 0x80)
                {
                    str = A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x814);
                }
                OnLANHostFound?.Invoke(str + e.Reply.Address.ToString());
            }
            lock (pendingLock)
            {
                pendingPings--;
            }
        }

        private static void DisposePingers()
        {
            try
            {
                lock (pingersLock)
                {
                    foreach (Ping ping in pingers)
                    {
                        ping.PingCompleted -= new PingCompletedEventHandler(OnPingCompleted);
                        ping.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                Logging.Log(A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x817), Category.Info, Priority.Medium);
            }
            // This runs even when disposal threw, so the next scan starts from an empty list and
            // listeners still hear that the scan finished.
            pingers.Clear();
            OnLANHostScanFinished?.Invoke();
        }
    }
}
