using System.Globalization;
using talnenia.Common;

namespace talnenia.Controller
{
    public static class Controller
    {
        /// <summary>
        /// The machine id given to this process, for example by the -machineid switch; empty when none.
        /// </summary>
        public static string MachineID { get; set; } = string.Empty;

        /// <summary>
        /// The culture-independent format used to write and read dates.
        /// </summary>
        public static DateTimeFormatInfo DateTimeFormat { get; set; } = CultureInfo.InvariantCulture.DateTimeFormat;

        public static bool IsDebugLog
        {
            get
            {
                var commandLine = new AppCommandLine();
                commandLine.Validate(System.Environment.GetCommandLineArgs());
                return commandLine.IsDebugLog;
            }
        }
    }
}
