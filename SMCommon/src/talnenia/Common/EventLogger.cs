using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;

namespace talnenia.Common
{
    /// <summary>
    /// Writes to the Windows Application event log, one source per MessagesSource, with the
    /// MessagesIds value as the instance id.
    /// </summary>
    public static class EventLogger
    {
        private static string LogName = "Application";

        /// <summary>
        /// String parts are joined with ApplicationConstants.EventMessageDelimiter; any other object,
        /// such as an ExpandoObject, is written as flat JSON; null writes an empty message.
        /// </summary>
        public static void EventLogEntry(MessagesSource source, MessagesIds id, object message)
        {
            string text;
            if (message == null)
                text = string.Empty;
            else if (message is string[] parts)
                text = string.Join(new string(ApplicationConstants.EventMessageDelimiter), parts);
            else
                text = JsonConvert.SerializeObject(message);

            if (!EventLog.SourceExists(source.ToString()))
            {
                EventLog.CreateEventSource(source.ToString(), LogName);
            }
            EventLog.WriteEntry(source.ToString(), text, EventLogEntryType.Information, (int)id);
        }

        public static void LogEvent(MessagesSource source, MessagesIds id, object message)
        {
            EventLogEntry(source, id, message);
        }
    }

    public static class CommonUtilEventsHelper
    {
        /// <summary>
        /// The newest Application log entry with this instance id, or null.
        /// </summary>
        public static EventLogEntry GetMostRecentEventLogEntry(long instanceId)
        {
            if (!EventLog.Exists("Application"))
                return null;
            using (var log = new EventLog("Application"))
            {
                return log.Entries.Cast<EventLogEntry>().LastOrDefault(entry => entry.InstanceId == instanceId);
            }
        }
    }
}
