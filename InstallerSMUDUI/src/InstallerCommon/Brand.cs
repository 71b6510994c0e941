namespace talnenia.InstallerCommon
{
	/// <summary>
	/// The product that an installer installs, as its window shows it.
	/// </summary>
	public class Brand
	{
		public Brand(string productName)
		{
			ProductName = productName;
		}

		public string ProductName { get; }
	}
}
