/*
 * Filters Application Insights telemetry in a processor chain. In the tray process, "ToolResults"
 * events with any property value exactly "1" or "3" are dropped, and every other item is passed to
 * the next processor.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using System;
using System.Diagnostics;
using System.Linq;

namespace SMCommon
{
	public class ToolResultProcessor : ITelemetryProcessor
	{
		private ITelemetryProcessor Next { get; set; }

		public ToolResultProcessor(ITelemetryProcessor next)
		{
			Next = next;
			_isTray = System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals(SMConstants.TrayAppProcessName);
		}

		public void Process(ITelemetry item)
		{
			if (item is EventTelemetry evt)
			{
				if (evt.Name.Equals("ToolResults", StringComparison.OrdinalIgnoreCase) && _isTray)
				{
					if (evt.Properties.Values.Contains("1") || evt.Properties.Values.Contains("3"))
					{
						return;
					}
				}
			}
			Next.Process(item);
		}

		/// <summary>
		/// Static, so every instance shares the flag set by the latest constructor.
		/// </summary>
		private static bool _isTray = false;
	}
}
