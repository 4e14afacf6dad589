/*
 * Renders the master page into a string, collapses whitespace inside the first title tag before
 * </head>, then writes the result out.
 */
using System;

namespace AjaxUploader.Demos
{
	public class SiteMaster : System.Web.UI.MasterPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Lazy capture stops at the first &lt;/title&gt;, with surrounding whitespace left outside
		/// the group.
		/// </summary>
		private static readonly System.Text.RegularExpressions.Regex TitleWhitespace =
			new System.Text.RegularExpressions.Regex(@"<title>\s*([\s\S]*?)\s*</title>", System.Text.RegularExpressions.RegexOptions.Compiled);

		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			using (var sw = new System.IO.StringWriter())
			{
				using (var htw = new System.Web.UI.HtmlTextWriter(sw))
				{
					base.Render(htw);
					var full = sw.ToString();
					int headEnd = full.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
					// The value 0 is also skipped, so a page without </head> is written unchanged.
					if (headEnd > 0)
					{
						string headPart = full.Substring(0, headEnd);
						// With count 1, "<title>\n  My   Page\n</title>" becomes "<title>My
						// Page</title>".
						headPart = TitleWhitespace.Replace(headPart, m => "<title>" + System.Text.RegularExpressions.Regex.Replace(m.Groups[1].Value, @"\s+", " ") + "</title>", 1);
						full = headPart + full.Substring(headEnd);
					}
					writer.Write(full);
				}
			}
		}
	}
}
