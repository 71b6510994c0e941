/*
 * Declares shared enums and delegates: credit periods valued by hour count (Hours24 is 24),
 * browser codes with Unknown at 0, uninstall reasons numbered 0 to 2, and two LAN host callbacks.
 */
using talnenia.Common;
using talnenia.Controller;

namespace SMCommon
{
    public enum ApplicationCredits
    {
        Hours1 = 1,
        Hours24 = 24,
        Hours48 = 48,
        Hours72 = 72
    }

    public enum BrowserApplication
    {
        Unknown = 0x0,
        InternetExplorer = 0x1,
        Firefox = 0x2,
        Chrome = 0x3,
        Opera = 0x4,
        Safari = 0x5,
        Edge = 0x6
    }

    public delegate void LANHostFinishedDelegate();

    public delegate void LANHostFoundDelegate(string s);

    public enum UninstallReason
    {
        UnistallProduct,
        ExpiredLicense,
        Repair
    }
}
