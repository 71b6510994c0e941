/*
 * Writes log entries to one text file, one timestamped line per entry carrying its category and
 * priority. Every overload goes through Write, which creates the folder on each call and swallows
 * any failure, returning -1 instead of throwing.
 */
using System;
using System.IO;
using Microsoft.Practices.Prism.Logging;

namespace talnenia.Common
{
    /// <summary>
    /// Appends one line per entry to SMCommon.log under TalneniaFolderPaths.LogsFolder.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// Serializes writers within this process only, so lines from concurrent threads never
        /// interleave; other processes appending to the same file are not coordinated by it.
        /// </summary>
        private static object logLock = new object();

        /// <summary>
        /// Discards Write's result, so a failure to log goes unnoticed.
        /// </summary>
        public static void Log(string message, Category category, Priority priority)
        {
            Write(message, category, priority);
        }

        /// <summary>
        /// display is ignored; the exception's ToString, which includes its type, message and stack
        /// trace, follows the message after a colon.
        /// </summary>
        public static int Log(string message, Exception exception, Category category, Priority priority, bool display)
        {
            return Write(message + ": " + exception, category, priority);
        }

        public static int Log(Exception exception, Category category, Priority priority)
        {
            return Write(exception.ToString(), category, priority);
        }

        /// <summary>
        /// Returns 0 when the line was written and -1 when the log file could not be written.
        /// </summary>
        private static int Write(string message, Category category, Priority priority)
        {
            try
            {
                lock (logLock)
                {
                    Directory.CreateDirectory(TalneniaFolderPaths.LogsFolder);
                    File.AppendAllText(Path.Combine(TalneniaFolderPaths.LogsFolder, "SMCommon.log"),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}/{2}] {3}{4}", DateTime.Now, category, priority, message, Environment.NewLine));
                }
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }
}
