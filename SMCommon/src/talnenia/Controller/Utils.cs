/*
 * Gathers machine and system details and drives toaster notifications for the application. Machine
 * identifiers come from hardware serials, network adapters or the DeviceId builder. They are
 * hashed and kept under the application's HKLM key, where GetMachineID stores them with DPAPI
 * protection. Before a toaster is fetched, ReportEvent throttles repeats of one event-log instance
 * and ToasterNextStart enforces a blackout window. GetRequest then builds a JSON request, merging
 * in any JSON or text found in the event message, and the request is encoded and sent under
 * toasterLock. The remaining helpers turn WMI rows into JSON, parse dates from mixed formats and
 * read or write compressed JSON files under one shared lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using A;
using DeviceId;
using DeviceId.Encoders;
using DeviceId.Formatters;
using talnenia.Common;
using talnenia.EntitlementDefinitions;
using talnenia.Resources;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static A.ce71e2c32c2ef2c909d68c64a7a9b9335;
using Category = Microsoft.Practices.Prism.Logging.Category;
using Priority = Microsoft.Practices.Prism.Logging.Priority;
using ToolData = talnenia.Common.Settings.ToolData;

namespace talnenia.Controller
{
    public static class Utils
    {
        /// <summary>
        /// One remembered event-log instance and the local time it was last allowed through;
        /// ReportEvent keeps a list of these as JSON in ToolData.ProcessedEvents.
        /// </summary>
        private class ProcessedEvent
        {
            long instanceId;
            System.DateTime lastShown;

            public long InstanceId { get { return instanceId; } set { instanceId = value; } }
            public DateTime LastShown { get { return lastShown; } set { lastShown = value; } }
        }

        #region Private Variables
        /// <summary>
        /// Replaced on every ReportEvent call that has an entry, by deserializing the stored JSON,
        /// so it carries no state from one call to the next.
        /// </summary>
        static System.Collections.Generic.List<ProcessedEvent> processedEvents = null;

        static object readWriteLock = new object(); // For reading or writing (1 thread at a time)
        /// <summary>
        /// Held by both SaveJSONToFile and ReadJSONFromFile, so inside this process a read never
        /// overlaps a write of the same data.
        /// </summary>
        static object jsonFileLock = new object(); // For reading and writing (1 thread at a time currently would be ok too)
        /// <summary>
        /// Lets only one SMCommon.API.GetToaster call run at a time, whichever
        /// RequestToasterContent overload made it.
        /// </summary>
        static object toasterLock = new object(); // For creating toasters
        #endregion

        static long oneKB = 1024;
        static long oneMB = oneKB * 1024;
        static long oneGB = oneMB * 1024;
        static long oneTB = oneGB * 1024;
        static long onePB = oneTB * 1024;
        /// <summary>
        /// FormatBytes picks the first entry that is not larger than the size, and uses the same
        /// index into ResourceUtil.ByteStringFormats, so the two arrays must keep the same length
        /// and order.
        /// </summary>
        static long[] byteSizes = new long[] { onePB, oneTB, oneGB, oneMB, oneKB, 2, 1 }; // Max to Min order


        /// <summary>
        /// Converts current DateTime to cultural independent DateTime
        /// </summary>
        public static DateTime DateTimeNow
        {
            // Now's ticks become an all-digit string longer than ten characters, which
            // ConvertToDate rebuilds with new DateTime(ticks); the result keeps the same clock
            // value but has DateTimeKind.Unspecified.
            get
            {
                return Utils.ConvertToDate(System.DateTime.Now.Ticks.ToString());
            }
        }

        public static string GetRandomString()
        {
            // Removes every occurrence of a looked-up string from the name that
            // Path.GetRandomFileName returns.
            return System.IO.Path.GetRandomFileName().Replace(c545c576ba572c805d952551d9aaa738a(1346), "");
        }


        /// <summary>
        /// This function fetches the baseboard serial number, or the MAC address of the fastest active network adapter when the query fails
        /// </summary>
        /// <returns>Serial number or MAC address in String format</returns>
        private static string GetBaseBoardSerial()
        {
            string machineId = string.Empty;

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(c545c576ba572c805d952551d9aaa738a(18270));

                // Sorting by one property and taking the first row keeps the choice fixed when
                // several boards are reported. If no rows come back, FirstOrDefault gives null
                // rather than string.Empty. If the selected property is null, ToString throws and
                // control moves to the adapter fallback.
                var serials = from board in searcher.Get().Cast<ManagementObject>()
                              orderby board[c545c576ba572c805d952551d9aaa738a(20032)]
                              select board[c545c576ba572c805d952551d9aaa738a(20069)].ToString();

                machineId = serials.FirstOrDefault();
            }
            catch
            {
                try
                {
                    // Among adapters that are up and are neither loopback nor PPP, the fastest one
                    // supplies its MAC address. If none qualifies, First throws, the inner catch
                    // swallows it, and the method returns string.Empty.
                    machineId = NetworkInterface.GetAllNetworkInterfaces()
                        .Where((adapter) => adapter != null && adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && adapter.NetworkInterfaceType != NetworkInterfaceType.Ppp)
                        .OrderByDescending((adapter) => adapter.Speed)
                        .First().GetPhysicalAddress().ToString();
                }
                catch
                {
                }
            }

            return machineId;
        }

        /// <summary>
        /// Returns the BIOS manufacturer and serial number
        /// </summary>
        /// <returns>Blank string if nothing could be get from the system</returns> 
        private static string GetBiosSerial()
        {
            var biosInfo = new StringBuilder();

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(c545c576ba572c805d952551d9aaa738a(18408));

                // Each row adds "first:second". With several rows the pairs are joined with no
                // separator between rows.
                foreach (ManagementObject bios in searcher.Get())
                {
                    var value = bios[c545c576ba572c805d952551d9aaa738a(17914)];
                    biosInfo.Append(Convert.ToString(value));
                    biosInfo.Append(':');
                    value = bios[c545c576ba572c805d952551d9aaa738a(6375)];
                    biosInfo.Append(Convert.ToString(value));
                }
            }
            catch (System.Exception ex)
            {
                // The error is logged and whatever text was gathered before the failure is still
                // returned.
                Common.Logging.Log(Common.CommonUtil.GetCurrentMethodName(), ex, Category.Exception, Priority.Medium, false);
            }

            return biosInfo.ToString();
        }



        /// <summary>
        /// When Controller.MachineID is set, it is returned and also written to a named string
        /// value under the application key. When it is unset, an id is computed from hardware: the
        /// baseboard serial, or the BIOS text if that is empty, is hashed with SHA-256 and the
        /// salt, then Base64-encoded. Nothing is written to the registry in that branch.
        /// </summary>
        public static string GetMACAddress()
        {
            var machineId = string.Empty;
            var source = new StringBuilder();

            machineId = Controller.MachineID;
            if (!string.IsNullOrEmpty(machineId))
            {
                // CreateSubKey opens the HKLM key, or creates it, with write access. It is not
                // inside a try, so a failure to get write access goes to the caller.
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(talnenia.Common.ApplicationConstants.AppRegistryRootPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    key.SetValue(c545c576ba572c805d952551d9aaa738a(14385), machineId, Microsoft.Win32.RegistryValueKind.String);
                }
            }
            else // Hashing
            {
                try
                {
                    source.Append(GetBaseBoardSerial()); // Append the baseboard serial number

                    // source is never null here. A null from GetBaseBoardSerial appends nothing,
                    // so the length test is what sends control to the BIOS fallback.
                    if (source == null || source.Length <= 0)
                        source.Append(GetBiosSerial()); // Append serial number from BIOS info
                }
                catch
                {
                    source.Append(GetBiosSerial());  // Append serial number from BIOS info
                }
                // This test always passes. If both lookups produced nothing, the empty input is
                // still hashed, so every such machine gets the same Base64 string.
                if (source != null)
                {
                    var sourceBytes = Encoding.UTF8.GetBytes(source.ToString()); // Convert it into array of bytes
                    var salt = new byte[] { 0, 0, 0, 0, 0, 0 }; // Salt placeholder
                    try
                    {
                        // A 32-byte SHA-256 digest encodes to a 44-character Base64 string. If
                        // hashing throws, machineId stays string.Empty.
                        machineId = Convert.ToBase64String(HashWithSalt(sourceBytes, salt)); // Hashed Result
                    }
                    catch { }
                }
            }

            return machineId;
        }

        /// <summary>
        /// This function hashes the original string with salt value to generate hashed content
        /// </summary>
        /// <param name="data">A byte array containing the original string as unicode utf-8 format</param>
        /// <param name="salt">A byte array containing the salt value which is added </param>
        /// <returns>Hashed content as byte array</returns>
        #region HashWithSalt(byte[], byte[]) : byte[]
        private static byte[] HashWithSalt(byte[] data, byte[] salt)
        {
            // The digest is taken over data followed by salt in one buffer. For example, 3 data
            // bytes and 6 salt bytes give a 9-byte buffer with the salt at indexes 3 to 8.
            var hashAlgorithm = new SHA256Managed(); // Using SHA256 hashing
                                                     // Create a buffer
            byte[] buffer =
                new byte[data.Length + salt.Length];
            // Copy original string in the buffer
            for (int dataIndex = 0; dataIndex < data.Length;
                 dataIndex++)
            {
                buffer[dataIndex] = data[dataIndex];
            }
            // Add salt, if any
            for (int saltIndex = 0; saltIndex < salt.Length;
                 saltIndex++)
            {
                buffer[data.Length +
                       saltIndex] =
                    salt[saltIndex];
            }
            // Send back the response
            return hashAlgorithm.ComputeHash(buffer);
        }
        #endregion


        /// <summary>
        /// Checks whether the toast events value exists in the application registry key.
        /// </summary>
        static bool HasToastEvents()
        {
            // RegistryView.Default means a 32-bit process reads the redirected view, unlike the
            // Registry64 reads further down. The value only has to exist; its type and content are
            // ignored.
            var registryPath = ApplicationConstants.AppRegistryRootPath;

            try
            {
                using (RegistryKey baseKey =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                using (RegistryKey appKey = baseKey.OpenSubKey(registryPath))
                {
                    if (appKey != null)
                    {
                        if (appKey.GetValue(CommonConstants.ToastEvents, null) != null)
                            return true;

                        return false;
                    }
                    else
                        return false;
                }
            }
            catch
            {
                // Any registry error counts as "no value", which makes ReportEvent refuse the
                // event.
                return false;
            }
        }

        #region Web
        /// <summary>
        /// An interval of 0 turns throttling off, and a call with no entry always passes. With an
        /// entry, the event is refused when HasToastEvents is false. Otherwise the method returns
        /// true and stamps the current time for an unseen instance id, or for a known id whose last
        /// showing is more than the interval in minutes ago. For example, with an interval of 60
        /// and LastShown at 10:00, a call at 10:45 returns false, and one at 11:01 returns true and
        /// sets LastShown to 11:01.
        /// </summary>
        public static bool ReportEvent(EventLogEntry eventLogEntry = null)
        {
            Int64 instanceId = 0;
            if (EntitlementController.EventsReportingMinInterval == 0)
            {
                return true;
            }

            if (eventLogEntry != null)
            {
                if (!HasToastEvents())
                    return false;

                processedEvents = new System.Collections.Generic.List<ProcessedEvent>();
                instanceId = eventLogEntry.InstanceId;
                // The freshly created list is thrown away here. A stored JSON null gives a null
                // list, which the else branch replaces.
                processedEvents = JsonConvert.DeserializeObject<System.Collections.Generic.List<ProcessedEvent>>(ToolData.ProcessedEvents);

                if (processedEvents != null && processedEvents.Count > 0)
                {
                    foreach (var processedEvent in processedEvents)
                    {
                        // Block if its been shown before for a interval
                        if (instanceId == processedEvent.InstanceId)
                        {
                            var lastShown = processedEvent.LastShown;
                            var now = System.DateTime.Now;

                            // Check the time interval
                            var elapsed = now - lastShown;
                            if (elapsed.TotalMinutes > EntitlementController.EventsReportingMinInterval)
                            {
                                processedEvent.LastShown = now;
                                var updatedEvents = JsonConvert.SerializeObject(processedEvents);
                                ToolData.ProcessedEvents = updatedEvents;
                                return true;
                            }
                            else
                                return false;
                        }
                    }

                    // Nothing in this method removes entries, so the stored JSON gains one entry
                    // for each distinct instance id that passes.
                    processedEvents.Add(new ProcessedEvent { InstanceId = instanceId, LastShown = System.DateTime.Now });
                    var addedEvents = JsonConvert.SerializeObject(processedEvents);
                    ToolData.ProcessedEvents = addedEvents;
                    return true;
                }
                else
                {
                    if (processedEvents == null)
                        processedEvents = new System.Collections.Generic.List<ProcessedEvent>();
                    processedEvents.Add(new ProcessedEvent { InstanceId = instanceId, LastShown = System.DateTime.Now });
                    var newEvents = JsonConvert.SerializeObject(processedEvents);
                    ToolData.ProcessedEvents = newEvents;
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Passing an event entry sends its instance id and message content in the request. The
        /// other overload always sends instance id 0.
        /// </summary>
        public static string GetToasterContent(ToasterType toasterType, EventLogEntry eventLogEntry = null, InstalledProduct installedProduct = InstalledProduct.SystemMechanic)
        {
            return RequestToasterContent(toasterType, eventLogEntry, installedProduct);
        }

        public static string GetToasterContent(ToasterType toasterType, InstalledProduct installedProduct = InstalledProduct.SystemMechanic)
        {
            return RequestToasterContent(toasterType, installedProduct);
        }

        /// <summary>
        /// hours above 1000 store the resource text for a permanent hide. For 1 to 1000, hours are
        /// added to DateTimeNow and the resulting ticks are stored; for example, 24 stores the
        /// ticks of this moment tomorrow. Zero or negative hours store an empty string. The
        /// property name is the hide base name, a looked-up separator and the tool id; a credit
        /// hide uses a separate base name, so the two kinds of hide never overwrite each other.
        /// </summary>
        public static void HideTool(Int32 toolId, Int32 hours, bool isCreditHide)
        {
            System.DateTime expiryDate = DateTimeNow;
            string expiryValue = string.Empty;

            if (hours > 1000)
                expiryValue = talnenia.Resources.Resources.Resources.DontShowToolAgain;
            else if (hours > 0)
            {
                expiryDate = expiryDate.AddHours(hours);
                expiryValue = expiryDate.Ticks.ToString();
            }

            string propertyName = Common.Settings.UserData.HideToolExpiryDate + c545c576ba572c805d952551d9aaa738a(18457) + toolId;
            if (isCreditHide)
                propertyName = Common.Settings.UserData.CreditHideToolExpiryDate + c545c576ba572c805d952551d9aaa738a(18457) + toolId;

            Common.Settings.UserData.SetProperty<string>(expiryValue, propertyName);
        }

        /// <summary>
        /// A blackout of 0 never allows a toaster and pushes the next start 4320 minutes (three
        /// days) ahead. Otherwise an unset stored time (DateTime.MinValue) allows one and sets the
        /// next start. A reached time does the same; an unreached time refuses. For example, with a
        /// blackout of 120 and a stored time of 14:00, a call at 13:30 returns false, and one at
        /// 14:05 returns true and stores 16:05.
        /// </summary>
        public static bool ToasterNextStart(Int32 blackoutMinues)
        {
            bool canShow = false;

            if (blackoutMinues == 0)
            {
                canShow = false;
                Common.Settings.AppData.ToasterNextStartDateTimeString = Utils.DateTimeNow.AddMinutes(4320);
                return false;
            }
            else
            {
                System.DateTime nextStart = Common.Settings.AppData.ToasterNextStartDateTimeString;
                if (nextStart != DateTime.MinValue)
                {
                    System.DateTime nextStartTime = nextStart;
                    if (Utils.DateTimeNow >= nextStartTime)
                    {
                        canShow = true;
                        Common.Settings.AppData.ToasterNextStartDateTimeString = Utils.DateTimeNow.AddMinutes(blackoutMinues);
                    }
                    else
                        canShow = false;
                }
                else
                {
                    Common.Settings.AppData.ToasterNextStartDateTimeString = Utils.DateTimeNow.AddMinutes(blackoutMinues);
                    canShow = true;
                }
            }
            return canShow;
        }
        /// <summary>
        /// The request text goes through LockBoxFactoryV3.EncodeString before the API call. Only
        /// the API call itself is held under toasterLock, so building requests can overlap across
        /// threads.
        /// </summary>
        private static string RequestToasterContent(ToasterType toasterType, EventLogEntry eventLogEntry = null, InstalledProduct installedProduct = InstalledProduct.SystemMechanic)
        {
            string content = string.Empty;

            string request = GetRequest(toasterType, eventLogEntry, installedProduct);
            if (request.Length == 0)
            {
                Common.Logging.Log(c545c576ba572c805d952551d9aaa738a(18460), Category.Info, Priority.Medium);
                return content;
            }

            string encodedRequest = LockBoxFactoryV3.EncodeString(request);

            lock (toasterLock)
            {
                content = SMCommon.API.GetToaster(encodedRequest);
            }

            return content;
        }

        /// <summary>
        /// Same send path as the overload above, but the request carries no event data and is not
        /// checked for length.
        /// </summary>
        private static string RequestToasterContent(ToasterType toasterType, InstalledProduct installedProduct = InstalledProduct.SystemMechanic)
        {
            string encodedRequest = LockBoxFactoryV3.EncodeString(GetRequest(toasterType, installedProduct));
            string content = string.Empty;
            lock (toasterLock)
            {
                content = SMCommon.API.GetToaster(encodedRequest);
            }

            return content;
        }


        /// <summary>
        /// EntitlementController.ActiveProduct is dereferenced both for the request and for the log
        /// line, so it must be set before any toaster request is built. The toaster type is sent as
        /// its integer value, and InstanceId is 0 when no entry is given.
        /// </summary>
        public static string GetRequest(ToasterType toasterType, EventLogEntry eventLogEntry = null, InstalledProduct installedProduct = InstalledProduct.SystemMechanic)
        {
            Int64 instanceId = eventLogEntry == null ? 0 : eventLogEntry.InstanceId;
            JObject request = JObject.FromObject(new {
                ProductId = EntitlementController.ProductId, ECommId = EntitlementController.ECommId, SerialNumber = EntitlementController.SerialNumber, ProductVersion = EntitlementController.ProductVersion, Language = Common.Settings.AppData.Language, SegmentId = EntitlementController.ActiveProduct.SegmentId, InstanceId = instanceId, ToasterType = (Int32)toasterType });
            talnenia.Common.Logging.Log(c545c576ba572c805d952551d9aaa738a(18545) + instanceId.ToString() + c545c576ba572c805d952551d9aaa738a(18590) + EntitlementController.ActiveProduct.SegmentId.ToString(), Category.Info, Priority.Medium);

            if (eventLogEntry != null)
            {
                // Merging happens after the base fields are set, so keys from the message can
                // overwrite them, including InstanceId.
                request = MergeEventMessage(request, eventLogEntry);
            }

            return request.ToString();
        }

        public static string GetRequest(ToasterType toasterType, InstalledProduct installedProduct = InstalledProduct.SystemMechanic)
        {
            Int64 instanceId = 0;
            JObject request = JObject.FromObject(new {
                ProductId = EntitlementController.ProductId, ECommId = EntitlementController.ECommId, SerialNumber = EntitlementController.SerialNumber, ProductVersion = EntitlementController.ProductVersion, Language = Common.Settings.AppData.Language, SegmentId = EntitlementController.ActiveProduct.SegmentId, InstanceId = instanceId, ToasterType = (Int32)toasterType });
            talnenia.Common.Logging.Log(c545c576ba572c805d952551d9aaa738a(18545) + instanceId.ToString() + c545c576ba572c805d952551d9aaa738a(18590) + EntitlementController.ActiveProduct.SegmentId.ToString(), Category.Info, Priority.Medium);

            return request.ToString();
        }

        private static string RemoveWhiteSpace(string value)
        {
            // Every whitespace character is removed, including line breaks. If the result then
            // ends with the looked-up string, exactly one final character is dropped, whatever
            // that string's length.
            value = string.Concat(value.Where(character => !char.IsWhiteSpace(character)));
            if (value.EndsWith(c545c576ba572c805d952551d9aaa738a(1346)))
            {
                value = value.Substring(0, value.Length - 1);
            }
            return value;
        }

        private static JObject MergeEventMessage(JObject request, EventLogEntry eventLogEntry)
        {
            // jsonEnd is one past the last '}', so a message with no '}' gives 0 and fails the
            // length test below, and a nested object is read whole. A span that is not JSON, such
            // as a GUID, falls through to the plain-text handling.
            int jsonStart = eventLogEntry.Message.IndexOf('{');
            int jsonEnd = eventLogEntry.Message.LastIndexOf('}') + 1;
            if (jsonStart != -1)
            {
                if (jsonEnd != -1)
                {
                    // The span must be at least four characters long, so "{}" and "{ }" go to
                    // plain-text handling. A span such as {"a":1} is seven characters and is
                    // parsed. When the first '{' comes after the last '}', the difference is
                    // negative and also fails this test.
                    if (jsonEnd - jsonStart > 3)
                    {
                        try
                        {
                            JObject messageJson = JObject.Parse(eventLogEntry.Message.Substring(jsonStart, jsonEnd - jsonStart));
                            foreach (var property in messageJson)
                            {
                                // Each top-level property of the message object is copied in by
                                // key, replacing any request field with the same name.
                                request[property.Key] = property.Value;
                            }
                            return request;
                        }
                        catch (JsonReaderException)
                        {
                        }
                    }
                }
            }
            // A message made only of whitespace leaves the request unchanged.
            if (string.IsNullOrEmpty(eventLogEntry.Message.Trim()))
            {
                Common.Logging.Log(c545c576ba572c805d952551d9aaa738a(18615), Category.Debug, Priority.Medium);
                return request;
            }

            string messageKey = RemoveWhiteSpace(eventLogEntry.Message);
            // The whitespace-stripped message becomes a property name with the value true, so two
            // messages that differ only in spacing give the same key.
            request[messageKey] = true;
            return request;
        }

        public static string EncryptString(string requestStr)
        {
            // Uses the older LockBoxFactory, not the V3 encoder used for toaster requests, with a
            // looked-up constant as the second argument.
            return LockBoxFactory.EncryptStringToString(requestStr, c545c576ba572c805d952551d9aaa738a(18674));
        }
        #endregion

        #region Get System Info
        public static string GetCurrentProductVersion()
        {
            string productVersion = "";
            try
            {
                // Any failure to read the executable's version info is swallowed, leaving an empty
                // string.
                productVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(TalneniaFolderPaths.ExecutableFullName).ProductVersion;
            }
            catch (Exception)
            {
            }
            return productVersion;
        }

        public static class SystemInfo
        {
            /// <summary>
            /// sourceName lets the JSON key differ from the WMI property name; an empty sourceName
            /// means the two are the same. If the lookup throws, the property is still built, with
            /// a null content array, so one unreadable property does not drop the whole row.
            /// </summary>
            private static JProperty GetProperty(string propertyName, ManagementObject managementObject, string sourceName = "")
            {
                if (sourceName == "")
                    sourceName = propertyName;

                try
                {
                    return new JProperty(propertyName, managementObject[sourceName]);
                }
                catch
                {
                    return new JProperty(propertyName, (object[])null);
                }
            }

            /// <summary>
            /// Each WMI row becomes one JSON object with three properties. A failure while querying
            /// or enumerating stops there and returns the rows collected so far, which may be an
            /// empty array.
            /// </summary>
            public static Newtonsoft.Json.Linq.JArray GetCPUInfo()
            {
                Newtonsoft.Json.Linq.JArray infoList = new Newtonsoft.Json.Linq.JArray();
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(c545c576ba572c805d952551d9aaa738a(19157));
                    foreach (ManagementObject managementObject in searcher.Get())
                    {
                        Newtonsoft.Json.Linq.JObject info = new Newtonsoft.Json.Linq.JObject();
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(13937), managementObject, ""));
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19216), managementObject, ""));
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19251), managementObject, ""));
                        infoList.Add(info);
                    }
                }
                catch
                {
                }

                return infoList;
            }

            public static Newtonsoft.Json.Linq.JArray GetVideoInfo()
            {
                Newtonsoft.Json.Linq.JArray infoList = new Newtonsoft.Json.Linq.JArray();
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(c545c576ba572c805d952551d9aaa738a(19278));
                    foreach (ManagementObject managementObject in searcher.Get())
                    {
                        Newtonsoft.Json.Linq.JObject info = new Newtonsoft.Json.Linq.JObject();
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17979), managementObject, ""));
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19349), managementObject, ""));
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19378), managementObject, ""));
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19413), managementObject, ""));
                        // The last two properties are read from WMI names that differ from their
                        // JSON keys.
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19434), managementObject, c545c576ba572c805d952551d9aaa738a(19453)));
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19494), managementObject, c545c576ba572c805d952551d9aaa738a(19517)));
                        infoList.Add(info);
                    }
                }
                catch
                {
                }

                return infoList;
            }

            public static Newtonsoft.Json.Linq.JArray GetDiskInfo()
            {
                Newtonsoft.Json.Linq.JArray infoList = new Newtonsoft.Json.Linq.JArray();
                try
                {
                    // The two-argument constructor takes a scope and then a query, so this query
                    // runs in the named namespace rather than the default one.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(c545c576ba572c805d952551d9aaa738a(19554), c545c576ba572c805d952551d9aaa738a(19623));
                    foreach (ManagementObject managementObject in searcher.Get())
                    {
                        Newtonsoft.Json.Linq.JObject info = new Newtonsoft.Json.Linq.JObject();
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17979), managementObject, c545c576ba572c805d952551d9aaa738a(19686)));
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19711), managementObject, ""));
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19720), managementObject, ""));
                        info.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19739), managementObject, ""));
                        infoList.Add(info);
                    }
                }
                catch
                {
                }
                return infoList;
            }

            /// <summary>
            /// The query runs outside any try, so WMI errors here reach the caller, unlike the
            /// array methods above. Only rows whose flag property reads as 1 contribute. A null or
            /// non-numeric flag throws inside the try and that row is skipped. If a second row
            /// qualifies, its first Add hits a duplicate key and throws, so only the first
            /// qualifying row's values are kept.
            /// </summary>
            public static JObject GetWEIInfo()
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery(c545c576ba572c805d952551d9aaa738a(19754)));
                ManagementObjectCollection results = searcher.Get();

                Newtonsoft.Json.Linq.JObject wei_List = new Newtonsoft.Json.Linq.JObject();
                foreach (ManagementObject managementObject in results)
                {
                    try
                    {
                        if (GetProperty(c545c576ba572c805d952551d9aaa738a(19807), managementObject, "").Value.Value<uint>() == 1)
                        {
                            wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17743), managementObject, ""));
                            wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17760), managementObject, c545c576ba572c805d952551d9aaa738a(19850)));
                            wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17783), managementObject, ""));
                            wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17802), managementObject, ""));
                            wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17829), managementObject, ""));
                            wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17852), managementObject, c545c576ba572c805d952551d9aaa738a(19867)));
                        }
                    }
                    catch
                    {
                    }
                }

                return wei_List;
            }

            public static JObject GetBIOSInfo()
            {
                // Uses the same query string as GetBiosSerial. With several rows, duplicate keys
                // make every row after the first add nothing.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery(c545c576ba572c805d952551d9aaa738a(18408)));
                ManagementObjectCollection results = searcher.Get();

                Newtonsoft.Json.Linq.JObject wei_List = new Newtonsoft.Json.Linq.JObject();
                foreach (ManagementObject managementObject in results)
                {
                    try
                    {
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17979), managementObject, ""));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17914), managementObject, ""));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(13315), managementObject, ""));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19890), managementObject, ""));
                    }
                    catch
                    {
                    }
                }

                return wei_List;
            }

            public static JObject GetOSInfo()
            {
                // All eleven properties from one row go into a single object. As in GetBIOSInfo, a
                // later row fails on its first duplicate key and adds nothing.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery(c545c576ba572c805d952551d9aaa738a(6880)));
                ManagementObjectCollection results = searcher.Get();

                Newtonsoft.Json.Linq.JObject wei_List = new Newtonsoft.Json.Linq.JObject();
                foreach (ManagementObject managementObject in results)
                {
                    try
                    {
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17736), managementObject, c545c576ba572c805d952551d9aaa738a(6951)));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(13315), managementObject, ""));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19925), managementObject, ""));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(17979), managementObject, ""));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19944), managementObject, ""));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(18096), managementObject, c545c576ba572c805d952551d9aaa738a(19967)));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19000), managementObject, ""));

                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(18044), managementObject, ""));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(18192), managementObject, ""));

                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(19988), managementObject, ""));
                        wei_List.Add(GetProperty(c545c576ba572c805d952551d9aaa738a(20009), managementObject, ""));
                    }
                    catch
                    {
                    }
                }

                return wei_List;
            }
        }
        #endregion

        public static List<string> GetIPAddresses()
        {
            List<string> addressList = new List<string>();
            try
            {
                // Only the addresses that DNS resolution of the local host name returns are
                // considered, and IPv6 entries are skipped. A resolution failure is logged and
                // yields an empty list.
                IPAddress[] addresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                foreach (IPAddress address in addresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        addressList.Add(address.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                talnenia.Common.Logging.Log(Common.CommonUtil.GetCurrentMethodName(), ex, Category.Exception, Priority.Medium, false);
            }

            return addressList;
        }

        public static string GetTimeZone()
        {
            // The offset is TimeSpan text, for example "-05:00:00" or "05:30:00", and depends on
            // daylight saving at the current moment.
            return System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTimeNow).ToString();
        }

        /// <summary>
        /// This method is to be used only for backward compatibility.
        /// </summary>
        public static string GetDateString(string anyCultureDate)
        {
            // Input that ConvertToDate cannot parse is formatted from whatever that method
            // returns, which may be DateTime.MinValue.
            return ConvertToDate(anyCultureDate).ToString(c545c576ba572c805d952551d9aaa738a(16600), Controller.DateTimeFormat);
        }

        /// <summary>
        /// Returns the custome date and time both.
        /// </summary>
        public static string GetDateAndTimeString(string anyCultureDate)
        {
            DateTime date = ConvertToDate(anyCultureDate);
            return date.ToString(c545c576ba572c805d952551d9aaa738a(6219), Controller.DateTimeFormat);
        }

        /// <summary>
        /// Returns the custom datetime as anycutltre string
        /// </summary>
        public static string GetDateAndTimeString(DateTime anyCultureDate)
        {
            return anyCultureDate.ToString(c545c576ba572c805d952551d9aaa738a(6219), Controller.DateTimeFormat);
        }

        /// <summary>
        /// Parsing is tried in this order: current culture; all-digit text longer than ten
        /// characters read as ticks; the looked-up exact format with Controller.DateTimeFormat; a
        /// general parse with that provider; a fixed looked-up culture. Null or empty input returns
        /// DateTime.Now. Each failed TryParse resets date to DateTime.MinValue, so input that no
        /// attempt accepts yields MinValue, not now.
        /// </summary>
        public static DateTime ConvertToDate(string dateStr)
        {
            DateTime date = DateTime.Now;
            if (string.IsNullOrEmpty(dateStr))
            {
                return date;
            }
            try
            {
                if (!DateTime.TryParse(dateStr, out date))
                {
                    long ticks = 0;
                    // The ticks string from DateTimeNow has 18 digits and lands here, while a
                    // ten-digit number such as "1234567890" skips this branch. Ticks outside the
                    // DateTime range make the constructor throw, and the catch below then returns
                    // MinValue.
                    if (dateStr.Length > 10 && long.TryParse(dateStr, out ticks))
                    {
                        date = new DateTime(ticks);
                    }
                    else if (!DateTime.TryParseExact(dateStr, c545c576ba572c805d952551d9aaa738a(18804), Controller.DateTimeFormat, System.Globalization.DateTimeStyles.None, out date))
                    {
                        if (!DateTime.TryParse(dateStr, Controller.DateTimeFormat, System.Globalization.DateTimeStyles.None, out date))
                        {
                            DateTime.TryParse(dateStr, new System.Globalization.CultureInfo(c545c576ba572c805d952551d9aaa738a(18821)), System.Globalization.DateTimeStyles.None, out date);
                        }
                    }
                }
            }
            catch { }

            return date;
        }

        /// <summary>
        /// A string argument binds to the string overload instead, so strings are stored as-is
        /// rather than JSON-encoded. Serialization errors are logged, not thrown.
        /// </summary>
        public static void SaveJSONToFile(string fileName, object contentObj)
        {
            try
            {
                string content = Newtonsoft.Json.JsonConvert.SerializeObject(contentObj);
                if (!string.IsNullOrEmpty(content))
                {
                    SaveJSONToFile(fileName, content);
                }
                else
                {
                    talnenia.Common.Logging.Log(c545c576ba572c805d952551d9aaa738a(18832), Category.Info, Priority.Medium);
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Log(c545c576ba572c805d952551d9aaa738a(18903), ex, Category.Exception, Priority.Medium, false);
            }
        }

        public static void SaveJSONToFile(string fileName, string content)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                if (!string.IsNullOrEmpty(content))
                {
                    try
                    {
                        // The compressed text replaces the whole file. An empty file name or empty
                        // content returns without writing or logging anything.
                        string compressed = StringCompressor.Compress(content);
                        if (!string.IsNullOrEmpty(compressed))
                        {
                            // The lock only orders access within this process; other processes can
                            // still touch the file at the same time.
                            lock (jsonFileLock)
                            {
                                System.IO.File.WriteAllText(fileName, compressed);
                            }
                        }
                        else
                        {
                            talnenia.Common.Logging.Log(c545c576ba572c805d952551d9aaa738a(18938) + fileName, Category.Info, Priority.Medium);
                        }
                    }
                    catch (Exception ex)
                    {
                        talnenia.Common.Logging.Log(c545c576ba572c805d952551d9aaa738a(18938) + fileName, ex, Category.Exception, Priority.Medium, false);
                    }
                }
            }
        }

        internal static string ReadMachineIdFromRegistry()
        {
            // The looked-up default survives only if the key is missing. When the key exists but
            // the value does not, the cast gives null. A non-string value makes the cast throw,
            // and this method has no catch.
            string machineId = c545c576ba572c805d952551d9aaa738a(18995);
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey appKey = baseKey.OpenSubKey(talnenia.Common.ApplicationConstants.AppRegistryRootPath, false))
            {
                if (appKey != null)
                {
                    machineId = (string)appKey.GetValue(c545c576ba572c805d952551d9aaa738a(19000));
                }
            }
            return machineId;
        }

        internal static bool HasMachineIdValue()
        {
            bool hasValue = false;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey appKey = baseKey.OpenSubKey(talnenia.Common.ApplicationConstants.AppRegistryRootPath, false))
            {
                // True only when the key exists and the value is present, of any type; the 64-bit
                // view is read whatever the process bitness.
                hasValue = appKey?.GetValue(c545c576ba572c805d952551d9aaa738a(19013)) != null;
            }
            return hasValue;
        }

        public static string ReadJSONFromFile(string fileName)
        {
            try
            {
                // The existence check runs outside the lock. A missing file, an empty file or any
                // read or decompress error all give null, with missing files logged at Info level
                // and errors at Exception level.
                if (System.IO.File.Exists(fileName))
                {
                    lock (jsonFileLock)
                    {
                        string content = System.IO.File.ReadAllText(fileName);
                        if (!string.IsNullOrEmpty(content))
                        {
                            return StringCompressor.Decompress(content);
                        }
                    }
                }
                else
                {
                    talnenia.Common.Logging.Log(c545c576ba572c805d952551d9aaa738a(19028) + fileName, Category.Info, Priority.Medium);
                }
            }
            catch (Exception ex)
            {
                talnenia.Common.Logging.Log(c545c576ba572c805d952551d9aaa738a(19073) + fileName, ex, Category.Exception, Priority.Medium, false);
            }
            return null;
        }

        public static bool IsDateWithinRange(DateTime date, int daysRange)
        {
            // TimeSpan.Days drops the fractional day. For example, 7.9 days ago with a range of 7
            // gives 7 and returns true, while 8.0 days ago returns false. Any future date gives a
            // negative count and returns true.
            return (DateTime.Now - date).Days <= daysRange;
        }

        public static string FormatBytes(long? size)
        {
            string formatted = "";
            if (!size.HasValue)
                return formatted;

            int index = 0;
            // The loop has an empty body and stops at the first unit that does not exceed size.
            // For example, 1536 stops at oneKB and gives 1.5, while 0 runs past every entry and
            // returns an empty string.
            for (; index < byteSizes.Length && (size < (byteSizes[index])); index++);
            if (index >= byteSizes.Length)
                return formatted;

            var value = System.Math.Round((double)size.Value / byteSizes[index], 2);
            formatted = string.Format(c545c576ba572c805d952551d9aaa738a(19126), value, ResourceUtil.ByteStringFormats[index]);
            return formatted;
        }

        public static bool IsServiceRunning(string serviceName)
        {
            bool isRunning = false;
            try
            {
                // Constructing a ServiceController with an unknown name does not throw; reading
                // Status does, and that exception is caught here, so the result is false.
                ServiceController service = new ServiceController(serviceName);

                if (service != null)
                    isRunning = service.Status.Equals(ServiceControllerStatus.Running);
            }
            catch
            {
            }

            return isRunning;
        }

        public static string GetDeviceID()
        {
            DeviceIdBuilder builder;

            string deviceId = null;
            string valueName = c545c576ba572c805d952551d9aaa738a(19141);
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey appKey = baseKey.OpenSubKey(talnenia.Common.ApplicationConstants.AppRegistryRootPath, RegistryKeyPermissionCheck.ReadSubTree))
            {
                // Each component is added in its own try, so one that cannot be read is simply
                // left out. The hash therefore changes if a component becomes readable or
                // unreadable later.
                builder = new DeviceIdBuilder();
                try { builder = builder.AddProcessorId(); }
                catch { }
                try { builder = builder.AddMotherboardSerialNumber(); }
                catch { }
                try { builder = builder.AddSystemDriveSerialNumber(); }
                catch { }
                try { builder = builder.AddSystemUUID(); }
                catch { }
                if (appKey != null)
                {
                    // The key is opened only to see whether the value exists; AddRegistryValue
                    // reads it again through the path built on the next line.
                    if (appKey.GetValue(valueName) != null)
                    {
                        builder = builder.AddRegistryValue(c545c576ba572c805d952551d9aaa738a(19150), Path.Combine(c545c576ba572c805d952551d9aaa738a(12910), talnenia.Common.ApplicationConstants.AppRegistryRootPath), valueName);
                    }
                }

                // The collected components are hashed with SHA-256 and the digest is
                // Base64-encoded into the returned string.
                deviceId = builder.UseFormatter(new HashDeviceIdFormatter(() => SHA256.Create(), new Base64ByteArrayEncoder())).ToString();
            }

            return deviceId;
        }

        /// <summary>
        /// The id is kept in the key's unnamed value as DPAPI data protected at LocalMachine scope,
        /// so it unprotects only on the machine that wrote it. Any failure to read it, such as a
        /// missing value, regenerates the id from GetDeviceID. With CreateRegValue set, the fresh
        /// id is stored protected and also as plain text under the same value name GetMACAddress
        /// writes. Without it, the registry is never written.
        /// </summary>
        public static string GetMachineID(bool CreateRegValue = true)
        {
            var entropy = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }; // Entropy placeholder
            byte[] protectedData;
            var machineId = string.Empty;
            try
            {
                if (CreateRegValue)
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (RegistryKey appKey = baseKey.CreateSubKey(talnenia.Common.ApplicationConstants.AppRegistryRootPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {

                        try
                        {
                            // A missing value casts to null and Unprotect then throws, so a first
                            // run always takes the catch path below.
                            protectedData = (byte[])appKey.GetValue(null);
                            var unprotectedData = System.Security.Cryptography.ProtectedData.Unprotect(protectedData, entropy, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                            machineId = Encoding.UTF8.GetString(unprotectedData);
                        }
                        catch
                        {
                            machineId = GetDeviceID();
                            try
                            {
                                protectedData = System.Security.Cryptography.ProtectedData.Protect(Encoding.UTF8.GetBytes(machineId), entropy, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                                appKey.SetValue(null, protectedData, Microsoft.Win32.RegistryValueKind.Binary);
                                appKey.SetValue(c545c576ba572c805d952551d9aaa738a(14385), machineId, Microsoft.Win32.RegistryValueKind.String);
                            }
                            catch
                            { }
                        }
                    }
                }
                else
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (RegistryKey appKey = baseKey.OpenSubKey(talnenia.Common.ApplicationConstants.AppRegistryRootPath,
                        false))
                    {
                        try
                        {
                            // If the key does not exist, appKey is null and the call throws inside
                            // this try, which falls back to GetDeviceID.
                            protectedData = (byte[])appKey.GetValue(null);
                            var unprotectedData = System.Security.Cryptography.ProtectedData.Unprotect(protectedData, entropy, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                            machineId = Encoding.UTF8.GetString(unprotectedData);
                        }
                        catch
                        {
                            machineId = GetDeviceID();
                        }
                    }
                }
            }
            catch
            {
            }
            // If opening or creating the key fails in the write branch, the outer catch leaves
            // machineId as string.Empty.
            return machineId;
        }

        private static bool IsActiveSyncRunning()
        {
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TalneniaFolderPaths.ActiveSyncExecutableName));
            // The executable's file name without its extension is matched against running process
            // names; one or more matches gives true.
            return processes.Count() > 0;
        }

        public static bool IsProcessElevated
        {
            get
            {
                var identity = WindowsIdentity.GetCurrent();
                // With UAC, an administrator running without elevation holds a filtered token, so
                // this returns false until the process is started elevated.
                return identity != null &&
                       new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
