using System;
using System.Diagnostics;
using System.Linq;

namespace SMCommon.Tests
{
    /// <summary>
    /// What a test reads from or changes on this machine: the event log, and shell commands.
    /// </summary>
    internal static class TestMachine
    {
        internal static int EventCount(long instanceId)
        {
            using (var log = new EventLog("Application"))
            {
                return log.Entries.Cast<EventLogEntry>().Count(entry => entry.InstanceId == instanceId);
            }
        }

        /// <summary>
        /// Runs a shell command and returns what it printed; a failing command throws.
        /// </summary>
        internal static string Run(string command, bool check = true)
        {
            var start = new ProcessStartInfo("/bin/sh", "-c \"" + command.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (check && process.ExitCode != 0)
                    throw new InvalidOperationException(command + " exited with " + process.ExitCode);
                return output;
            }
        }
    }
}
