using System.IO;
using talnenia.Common;

namespace SMCommon.EventToasters
{
    public static class ToasterUtils
    {
        /// <summary>
        /// Starts the toaster helper beside the program for this hint id, with the argument
        /// "location:EventsTriggered:hintId" for an event toaster and "location:hintId" otherwise.
        /// False when the helper cannot be started.
        /// </summary>
        public static bool DisplayToaster(int hintId, bool isEventToaster, bool waitForExit)
        {
            string location = Path.Combine(SMConstants.AppLocation, TalneniaFolderPaths.ActiveSyncExecutableName);
            string argument = location + CommonConstants.DelimiterSingleColon
                + (isEventToaster ? CommonConstants.EventsTriggered + CommonConstants.DelimiterSingleColon : "") + hintId;

            var helper = File.Exists(location) ? CommonUtil.OpenWithStartInfo(location, argument) : null;
            if (helper == null)
                return false;
            if (waitForExit)
                helper.WaitForExit();
            return true;
        }
    }
}
