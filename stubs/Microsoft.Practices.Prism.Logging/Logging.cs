// Stand-in for the logging enums of Prism 4 (Microsoft.Practices.Prism.Logging), which no served
// package holds. Only the members that SMCommon names are here.
namespace Microsoft.Practices.Prism.Logging
{
	/// <summary>
	/// Kind of a log entry.
	/// </summary>
	public enum Category
	{
		Debug,
		Exception,
		Info,
		Warn
	}

	/// <summary>
	/// Importance of a log entry.
	/// </summary>
	public enum Priority
	{
		None,
		High,
		Medium,
		Low
	}
}
