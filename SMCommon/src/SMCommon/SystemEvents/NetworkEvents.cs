/*
 * Raises two kinds of network notifications through static callbacks. On each network address
 * change, it runs netsh to check whether the Wi-Fi connection uses open authentication. If it
 * does, it logs an event, shows a toaster and calls its callback, and a 5-second timer then holds
 * off repeat reports. Separately, every 60 seconds it pings the gateway's address prefix through
 * PingUtils and collects the hosts that answer. After each sweep it reports hosts absent from the
 * previous sweep, together with their reverse-DNS names. The two host lists and the scan timer are
 * static state shared by the PingUtils callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Timers;
using talnenia.Common;
using Microsoft.Practices.Prism.Logging;
using SMCommon.EventToasters;

namespace SMCommon.SystemEvents
{
    public class NetworkEventArgs : EventArgs
    {
        public NetworkEventArgs()
        {
        }

        public string NewLANHost
        {
            get { return _lanHost; }
            set { _lanHost = value; }
        }

        public string Hostname
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        private string _lanHost;
        private string _hostname;
    }

    public class NetworkEvents
    {
        private readonly string     _strPregroundProcess = @"(?<=\\)[^\\]+(?=_)";
        public NetworkEvents()
        {
        }

        private static SystemEventHandler  _callbackOnOpenWiFiConnection = null;
        private static SystemEventHandler  _callbackLANHostChanged = null;
        /// <summary>
        /// Set after an open-network report and cleared by the 5-second timer; while it is set,
        /// address changes are ignored.
        /// </summary>
        private static bool                _isRestartMonitoring = false;
        private static Timer               _timerToRestartMonitoring = null;
        private static Timer               _timerTillNetworkStable = null;
        private static string              _subnetMask = null;
        private static IPAddress           _defaultGateway = null;
        /// <summary>
        /// Hosts answering in the sweep now running, each listed once.
        /// </summary>
        private static List<string>        _lanHostListDuringScanning = new List<string>();
        /// <summary>
        /// Hosts from the last completed sweep that had answers, compared against the next sweep to
        /// find newcomers.
        /// </summary>
        private static List<string>        _postScanningLANHostList = new List<string>();

        /// <summary>
        /// The 5-second timer is only configured here, not started; OnNetworkAddressChanged starts
        /// it after each report.
        /// </summary>
        public static void NotifyOpenWifiConnection(SystemEventHandler callback)
        {
            _callbackOnOpenWiFiConnection = callback;
            _timerToRestartMonitoring = new Timer();
            _timerToRestartMonitoring.Interval = 5000;
            _timerToRestartMonitoring.Elapsed += OnTimerElapsed;
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        }

        /// <summary>
        /// Starts the 60-second scan timer and derives the address prefix to ping from the default
        /// gateway. When no gateway is found, the prefix stays null.
        /// </summary>
        public static void NotifyNetworkHostChanges(SystemEventHandler callback)
        {
            _callbackLANHostChanged         = callback;
            _timerTillNetworkStable         = new System.Timers.Timer();
            _timerTillNetworkStable.Interval= 60000;
            _timerTillNetworkStable.Elapsed += OnTillNetworkStabilizeElapsed;
            _timerTillNetworkStable.Enabled = true;
            _defaultGateway                 = CommonUtil.GetDefaultGateway();
            if (_defaultGateway != null)
            {
                _subnetMask =  _defaultGateway.ToString();
                int x = _subnetMask.LastIndexOf('.');
                if (x > 0)
                {
                    _subnetMask = _subnetMask.Substring(0, x+1);
                }
            }
        }

        /// <summary>
        /// Fires every 60 seconds while the timer is enabled and starts a ping sweep of the stored
        /// prefix.
        /// </summary>
        private static void OnTillNetworkStabilizeElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {     
            // Removed first, so each tick leaves one subscription of each handler.
            PingUtils.OnLANHostFound            -= OnLANHostFoundCallback;
            PingUtils.OnLANHostScanFinished     -= new LANHostFinishedDelegate(OnLANHostScanFinishedCallback);
            PingUtils.OnLANHostFound            += OnLANHostFoundCallback;
            PingUtils.OnLANHostScanFinished     += new LANHostFinishedDelegate(OnLANHostScanFinishedCallback);
            PingUtils.Ping(_subnetMask);
        }

        /// <summary>
        /// Reverse-resolves an address. It returns the address text if the lookup result is null,
        /// and an empty string if the lookup throws.
        /// </summary>
        public static string DoGetHostEntry(IPAddress address)
        {
            try
            {
                IPHostEntry	 lookup = System.Net.Dns.GetHostEntry(address);
                if (lookup != null)
                    return lookup.HostName;
                else
                    return address.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs when a sweep ends. A sweep with no answers returns early and changes nothing; the
        /// timer is still enabled in that case, because only a found host disables it. The first
        /// sweep with answers only seeds the baseline. Later sweeps report each host missing from
        /// the baseline, then make the current sweep the new baseline.
        /// </summary>
        private static void OnLANHostScanFinishedCallback()
        {
            if(_lanHostListDuringScanning.Count == 0)
            {
                return;
            }

            if (_postScanningLANHostList.Count == 0) {
                _postScanningLANHostList.AddRange(_lanHostListDuringScanning);
            }
            else
            {
                //find potential new hosts
                try
                {
                    foreach (string host in _lanHostListDuringScanning)
                    {
                        if (_postScanningLANHostList.Any(_ => _ == host) == false)
                        {
                            //new host, report
                            if(_callbackLANHostChanged != null) {
                                NetworkEventArgs args = new NetworkEventArgs();
                                string hostname = DoGetHostEntry(IPAddress.Parse(host));
                                args.NewLANHost = host;
                                args.Hostname = hostname;
                                _callbackLANHostChanged(null, args);
                            }
                        }
                    }
                }
                catch(Exception) {}
                
                // Replaced whether or not the loop completed, so hosts that stopped answering also
                // drop out of the baseline.
                _postScanningLANHostList.Clear();
                _postScanningLANHostList.AddRange(_lanHostListDuringScanning);
            }
            
            _lanHostListDuringScanning.Clear();
            // Re-enables the timer that OnLANHostFoundCallback turned off, so the next sweep
            // starts 60 seconds later.
            _timerTillNetworkStable.Enabled = true;     //restart for future scans
        }

        /// <summary>
        /// Called for each answering host. It disables the scan timer so no new sweep starts while
        /// this one runs, and adds the address only if it is not already listed.
        /// </summary>
        private static void OnLANHostFoundCallback(string ip)
        {
            NetworkEventsWithRouterFound    cmp = new NetworkEventsWithRouterFound();
            cmp.routerIP = ip;
            _timerTillNetworkStable.Enabled = false;

            bool bFind = false;
            try
            {
                bFind = _lanHostListDuringScanning.Any(cmp.isRouterIPStored);
            }
            catch(Exception)
            {
                bFind = false;
            }
            if (bFind == false)
            {
                // Not present, add a new one
                try
                {
                    _lanHostListDuringScanning.Add(cmp.routerIP);
                }
                catch (Exception ex)
                {
                    Logging.Log("OnLANHostFoundCallback, Failed: " + ex.StackTrace, ex, Category.Debug, Priority.Medium, false);
                }
            }
        }

        /// <summary>
        /// Ends the 5-second quiet period, so the next address change is checked again.
        /// </summary>
        private static void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _isRestartMonitoring    = false;
            _timerToRestartMonitoring.Stop();
        }

        /// <summary>
        /// Checks only when a callback is set and no report was made in the last 5 seconds. A
        /// positive check calls the callback and starts the quiet period.
        /// </summary>
        private static void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            if (_callbackOnOpenWiFiConnection != null)
            {
                if (_isRestartMonitoring == false)
                {
                    if (CheckIfConnectedOpenWifi())
                    {
                        _callbackOnOpenWiFiConnection(sender, e);
                        _isRestartMonitoring = true;
                        _timerToRestartMonitoring.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Runs "netsh wlan show interface" and reads lowercased lines. Only the first line
        /// containing "state" is examined. Returns true when that line says "connected", not
        /// "disconnected", and the "authentication" line after it says "open"; the network's name
        /// is then read from the "ssid" line after it.
        /// </summary>
        private static bool CheckIfConnectedOpenWifi()
        {
            bool	bWiFiNetworkConnected = false;

            using Process	process = new Process();
            process.StartInfo.FileName = @"netsh";
            process.StartInfo.Arguments = "wlan show interface";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
            string		result;
            while (!(process.StandardOutput.EndOfStream))
            {
                result = process.StandardOutput.ReadLine();
                result = result.ToLower();
                if (result.Contains("state"))
                {
                    // Plain substring tests are used, and "disconnected" also contains
                    // "connected", hence the second test.
                    if (result.Contains("connected") && !result.Contains("disconnected"))
                    {
                        //find out the SSID name and the authentication in the lines after the state line
                        string[] lines = process.StandardOutput.ReadToEnd().ToLower().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                        // Only a network whose authentication is open is unsecured.
                        bWiFiNetworkConnected = lines.Any(o => o.Contains("authentication") && o.Split(':').Last().Trim() == "open");
                        // Lines with "bssid" also contain "ssid", so they are excluded to reach
                        // the network name line.
                        string ssidNameLine = lines.FirstOrDefault(o => o.Contains("ssid") && !o.Contains("bssid"));
                        string SSIDname = String.Empty;
                        if (ssidNameLine != null)
                        {
                            // Takes the text after the first colon, so "ssid : homenet" gives
                            // "homenet".
                            SSIDname = ssidNameLine.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1].TrimStart();
                        }

                        if (bWiFiNetworkConnected)
                            DoCopyUnsecureNetworkToPickupFile(SSIDname);
                    }
                    // The loop stops after the first state line, whether it reported connected or
                    // not.
                    break;
                }
            }
            // Waits for netsh to exit once its output has been read.
            process.WaitForExit();
            return bWiFiNetworkConnected;
        }

        /// <summary>
        /// Builds the message text, using a placeholder when no SSID was read. It stores the text
        /// as a property of a dynamic object passed to EventLogger.LogEvent, then shows the toaster
        /// for the same message id.
        /// </summary>
        private static void DoCopyUnsecureNetworkToPickupFile(string SSIDname)
        {
            var	suspiciousWifiSSid = (SSIDname != string.Empty ? SSIDname : "<not found> ( Quick Clean )");
            suspiciousWifiSSid = "Possible Suspicious Wi-Fi Access Detected - " + suspiciousWifiSSid;

            dynamic dynObject = new ExpandoObject();
            dynObject._suspiciousUnsecureNetworkName = suspiciousWifiSSid;
            EventLogger.LogEvent(MessagesSource.enSystemMechanic, MessagesIds.SM_UNSECURE_NETWORK_CONNECT, dynObject);

            ToasterUtils.DisplayToaster((int)MessagesIds.SM_UNSECURE_NETWORK_CONNECT, true, false);
        }

        /// <summary>
        /// Holds one address so that its method can serve as the predicate for Any in the duplicate
        /// check.
        /// </summary>
        private sealed class NetworkEventsWithRouterFound
        {
            public string        routerIP;

            internal bool isRouterIPStored(string sStored)
            {
                return sStored == routerIP;
            }
        }
    }
}
