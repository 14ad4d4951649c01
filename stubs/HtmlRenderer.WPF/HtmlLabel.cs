// Stand-in for the HtmlRenderer.WPF package, which NuGet does not serve here. It renders no HTML:
// it shows the text of the HTML with the tags removed and the entities decoded.
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace TheArtOfDev.HtmlRenderer.WPF
{
	/// <summary>
	/// Shows the plain text of the HTML set as Text.
	/// </summary>
	public class HtmlLabel : TextBlock
	{
		private string html = "";

		public HtmlLabel()
		{
			this.TextWrapping = TextWrapping.Wrap;
		}

		/// <summary>
		/// The HTML to show.
		/// </summary>
		public new string Text
		{
			get { return this.html; }
			set
			{
				this.html = value ?? "";
				base.Text = WebUtility.HtmlDecode(Regex.Replace(this.html, "<[^>]*>", ""));
			}
		}
	}
}
