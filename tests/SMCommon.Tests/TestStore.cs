using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using talnenia.Common;

namespace SMCommon.Tests
{
    /// <summary>
    /// What the library stored, read the way another process would, and the stored entitlement a
    /// test sets up (never one that passes the licence check).
    /// </summary>
    internal static class TestStore
    {
        internal static JObject Settings()
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(TalneniaFolderPaths.AppDataFolder, "Settings.json")));
        }

        internal static void SetEntitlement(string name, object value)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = baseKey.CreateSubKey(ApplicationConstants.EntitlementRootPath))
            {
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }
    }
}
