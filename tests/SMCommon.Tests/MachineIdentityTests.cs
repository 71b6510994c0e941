/*
 * Checks how Utils.GetMachineID keeps the machine id in the 64-bit HKLM app key, whose default
 * value holds the id protected with DPAPI at machine scope. Repeated calls, and a call after the
 * stored value is corrupted, must give the same id. A third test sets Controller.MachineID and
 * checks that GetMACAddress returns it and writes it under the app key.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using talnenia.Common;
using talnenia.Controller;
using Xunit;

namespace SMCommon.Tests
{
    public class MachineIdentityTests
    {
        [Fact]
        public void GetMachineID_GivesTheSameIdEachCallAndKeepsItProtected()
        {
            string first = Utils.GetMachineID(true);
            string second = Utils.GetMachineID(true);

            Assert.Equal(44, first.Length);
            Assert.Equal(first, second);
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var appKey = baseKey.OpenSubKey(ApplicationConstants.AppRegistryRootPath))
            {
                var stored = (byte[])appKey.GetValue(null);
                var unprotected = ProtectedData.Unprotect(stored, new byte[8], DataProtectionScope.LocalMachine);
                Assert.Equal(first, Encoding.UTF8.GetString(unprotected));
            }
        }

        [Fact]
        public void GetMachineID_RegeneratesWhenTheStoredValueCannotBeUnprotected()
        {
            string id = Utils.GetMachineID(true);
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var appKey = baseKey.CreateSubKey(ApplicationConstants.AppRegistryRootPath))
            {
                // Three arbitrary bytes are not valid DPAPI output, so unprotecting fails inside
                // GetMachineID; the id must still match, which requires it to be rebuilt from the
                // same machine data rather than generated anew.
                appKey.SetValue(null, new byte[] { 1, 2, 3 }, RegistryValueKind.Binary);
            }

            Assert.Equal(id, Utils.GetMachineID(true));
        }

        [Fact]
        public void GetMACAddress_StoresAndReturnsTheGivenMachineId()
        {
            // Controller.MachineID is static and shared by every test in the process, hence the
            // finally block that empties it again.
            Controller.MachineID = "given-machine-id";
            try
            {
                Assert.Equal("given-machine-id", Utils.GetMACAddress());
                // Registry.LocalMachine, unlike the explicit 64-bit view above, opens whichever
                // view matches the running process.
                using (var appKey = Registry.LocalMachine.OpenSubKey(ApplicationConstants.AppRegistryRootPath))
                {
                    // Any value name may hold the id, so every value of the key is searched.
                    Assert.Contains(appKey.GetValueNames(), name => appKey.GetValue(name) as string == "given-machine-id");
                }
            }
            finally
            {
                Controller.MachineID = string.Empty;
            }
        }
    }
}
