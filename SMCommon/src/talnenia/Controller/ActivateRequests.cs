/*
 * Carries the fields of an activation request as settable properties, with no validation or
 * behaviour of its own.
 */
using System;

namespace talnenia.Controller
{
	public class ActivateRequests
	{
		public string MachineID { get; set; }

		/// <summary>
		/// Unlike the string properties, which stay null when unset, this Guid can never be null.
		/// </summary>
		public Guid ECommId { get; set; }

		public Guid ProductId { get; set; }

		public string DeviceName { get; set; }

		public string UserId { get; set; }

		public string LicenseKey { get; set; }

		public string Language { get; set; }

		public string ProductVersion { get; set; }

		public string Source { get; set; }
	}
}
