using System;
using System.Globalization;
using talnenia.Common;
using Microsoft.Win32;

namespace talnenia.Controller
{
    /// <summary>
    /// Reads the stored entitlement under ApplicationConstants.EntitlementRootPath: the product values
    /// named by EntConst, and the feature values under their own property names. Each read goes to
    /// the registry, so a changed entitlement is seen at once.
    /// </summary>
    public static class EntitlementController
    {
        /// <summary>
        /// The entitled product; with no stored entitlement, a product whose values are empty.
        /// </summary>
        public static Product ActiveProduct
        {
            get
            {
                return new Product
                {
                    ProductId = GetString(EntConst.Ent_ProductId),
                    ProductName = GetString(EntConst.Ent_Name),
                    ECommId = GetString(EntConst.Ent_ECommId),
                    EmailAddress = GetString(EntConst.Ent_Email),
                    SerialNumber = GetString(EntConst.Ent_SerialNumber),
                    ExpDateStr = GetString(EntConst.Ent_ExpDate),
                    SegmentId = GetInt("SegmentId", 0),
                };
            }
        }

        public static string ProductId => GetString(EntConst.Ent_ProductId);
        public static string ECommId => GetString(EntConst.Ent_ECommId);
        public static string SerialNumber => GetString(EntConst.Ent_SerialNumber);
        public static string ProductVersion => Utils.GetCurrentProductVersion();

        /// <summary>
        /// True when there is no stored entitlement, or its expiry date is missing or has passed.
        /// </summary>
        public static bool IsServiceExpired
        {
            get
            {
                DateTime expiry;
                if (string.IsNullOrEmpty(ProductId) ||
                    !DateTime.TryParse(GetString(EntConst.Ent_ExpDate), CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                    return true;
                return expiry < DateTime.Now;
            }
        }

        /// <summary>
        /// Minutes between two reports of the same event; 0 turns the throttle off.
        /// </summary>
        public static int EventsReportingMinInterval => GetInt(nameof(EventsReportingMinInterval), 0);
        /// <summary>
        /// The toaster definitions as a JSON array; empty when none are stored.
        /// </summary>
        public static string ToasterEventDefinitions => GetString(nameof(ToasterEventDefinitions));
        public static string ChromeSafeWebInstallUrl => GetString(nameof(ChromeSafeWebInstallUrl));
        public static string EdgeSafeWebInstallUrl => GetString(nameof(EdgeSafeWebInstallUrl));
        public static string FirefoxSafeWebInstallUrl => GetString(nameof(FirefoxSafeWebInstallUrl));
        public static bool PrivateSearchUpsellEnabled => GetInt(nameof(PrivateSearchUpsellEnabled), 0) != 0;
        public static bool SmartActiveCareEnabled => GetInt(nameof(SmartActiveCareEnabled), 0) != 0;
        public static bool EnableTelemetry => GetInt(nameof(EnableTelemetry), 0) != 0;
        public static double MaxTelemetryItemsPerSecond => GetInt(nameof(MaxTelemetryItemsPerSecond), 5);
        /// <summary>
        /// Semicolon-separated telemetry types to sample; empty samples every type.
        /// </summary>
        public static string TelemetrySamplingTypes => GetString(nameof(TelemetrySamplingTypes));

        private static object GetValue(string name)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = baseKey.OpenSubKey(ApplicationConstants.EntitlementRootPath, false))
            {
                return key?.GetValue(name);
            }
        }

        private static string GetString(string name)
        {
            return Convert.ToString(GetValue(name), CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private static int GetInt(string name, int defaultValue)
        {
            int value;
            return int.TryParse(GetString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
