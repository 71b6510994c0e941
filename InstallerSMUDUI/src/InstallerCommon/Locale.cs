using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace talnenia.InstallerCommon
{
	/// <summary>
	/// The installer's texts, from the program's own resources.
	/// </summary>
	public class Locale
	{
		private readonly ResourceManager resources;

		public Locale(ResourceManager resources)
		{
			this.resources = resources;
		}

		/// <summary>
		/// The text for the current UI culture; the key itself when the resources have none.
		/// </summary>
		public string GetString(string key)
		{
			return resources.GetString(key) ?? key;
		}

		/// <summary>
		/// Sets the text or content of each named TextBlock, Button and Hyperlink under the grid that
		/// has a string of that name, for the culture (the current UI culture when null).
		/// </summary>
		public void InitializeGridTreeForLocale(Grid grid, CultureInfo culture)
		{
			Localize(grid, culture);
		}

		private void Localize(DependencyObject element, CultureInfo culture)
		{
			string name = (element as FrameworkElement)?.Name ?? (element as FrameworkContentElement)?.Name;
			string text = string.IsNullOrEmpty(name) ? null : resources.GetString(name, culture);
			if (text != null)
			{
				if (element is TextBlock textBlock)
					textBlock.Text = text;
				else if (element is Button button)
					button.Content = text;
				else if (element is Hyperlink hyperlink)
				{
					hyperlink.Inlines.Clear();
					hyperlink.Inlines.Add(new Run(text));
				}
			}

			foreach (object child in LogicalTreeHelper.GetChildren(element))
			{
				if (child is DependencyObject childElement)
					Localize(childElement, culture);
			}
		}
	}
}
