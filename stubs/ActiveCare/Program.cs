// Stand-in for the suite's toaster helper program ActiveCare.exe, which SMCommon starts beside the
// program as "location:EventsTriggered:eventId" (or "location:hintId"). It shows the toaster by
// logging TOASTER_SHOW (8000) with the message "hintId:eventId", the toaster's hint being the id it
// was given, writes the last-toaster-display date file and exits 0. The ACTIVECARE_EXIT_CODE
// environment variable sets another exit code for a run; the toaster is then not shown.
using System;
using System.IO;
using talnenia.Common;

namespace ActiveCare
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int exitCode;
			int.TryParse(Environment.GetEnvironmentVariable("ACTIVECARE_EXIT_CODE"), out exitCode);
			if (exitCode != 0)
				return exitCode;

			string[] parts = string.Join(" ", args).Split(':');
			string id = parts[parts.Length - 1];
			EventLogger.EventLogEntry(MessagesSource.esMessageToaster, MessagesIds.TOASTER_SHOW, new[] { id + CommonConstants.DelimiterSingleColon + id });

			Directory.CreateDirectory(Path.GetDirectoryName(CommonUtil.LastToasterDisplayDateTimeFile));
			File.WriteAllText(CommonUtil.LastToasterDisplayDateTimeFile, DateTime.Now.ToString("o"));
			return 0;
		}
	}
}
