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
            if (!EventLog.Exists("Application"))
                return 0;
            using (var log = new EventLog("Application"))
            {
                return log.Entries.Cast<EventLogEntry>().Count(entry => entry.InstanceId == instanceId);
            }
        }

        internal static string LastLogLine()
        {
            return System.IO.File.ReadLines(System.IO.Path.Combine(talnenia.Common.TalneniaFolderPaths.LogsFolder, "SMCommon.log")).Last();
        }

        /// <summary>
        /// Puts the stand-ins for netsh and the URL opener first on PATH, for this process and what it starts.
        /// </summary>
        internal static void UseStubsOnPath()
        {
            string stubs = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs-path");
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(stubs + ":"))
                Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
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
