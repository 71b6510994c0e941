namespace talnenia.Resources
{
    public static class ResourceUtil
    {
        /// <summary>
        /// Unit names in the order of Utils.byteSizes, largest first.
        /// </summary>
        public static string[] ByteStringFormats = new string[] { "PB", "TB", "GB", "MB", "KB", "Bytes", "Byte" };
    }
}

namespace talnenia.Resources.Resources
{
    public static class Resources
    {
        public static string DontShowToolAgain = "DontShowAgain";
    }
}
