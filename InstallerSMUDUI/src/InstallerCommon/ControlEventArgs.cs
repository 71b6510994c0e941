using System;

namespace talnenia.InstallerCommon
{
	/// <summary>
	/// A step of the install logic: its text, how verbose it is (the window logs from 6 and shows
	/// from 4 when Display is set), and the percent done so far (0 when unchanged).
	/// </summary>
	public class ControlEventArgs : EventArgs
	{
		public ControlEventArgs(int debugLevel, string text, bool display, int percent)
		{
			DebugLevel = debugLevel;
			Text = text;
			Display = display;
			Percent = percent;
		}

		public int DebugLevel { get; }
		public string Text { get; }
		public bool Display { get; }
		public int Percent { get; }
	}
}
