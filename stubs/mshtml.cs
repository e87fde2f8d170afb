// Stand-in for the mshtml interop types through which Form1 reads the browser's page:
// there is no IE and no COM here. One object is both the document and its body, so that
// each cast in Form1 holds; only the members that Form1 reads are here.
namespace mshtml
{
	using System.Net;
	using System.Text.RegularExpressions;

	public interface IHTMLElement
	{
		string innerText { get; }
		string innerHTML { get; }
	}

	public interface DispHTMLDocument
	{
		IHTMLElement body { get; }
	}

	public interface HTMLDocument : DispHTMLDocument
	{
	}

	public interface DispHTMLBody : IHTMLElement
	{
	}

	public interface HTMLBody : DispHTMLBody
	{
	}

	public class HTMLDocumentClass : HTMLDocument, HTMLBody
	{
		private string html;

		public HTMLDocumentClass(string html)
		{
			this.html = html;
		}

		public IHTMLElement body
		{
			get { return this; }
		}

		// the markup inside <body>...</body>, or the whole text where there is no body tag
		public string innerHTML
		{
			get
			{
				Match m = Regex.Match(html, @"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
				return m.Success ? m.Groups[1].Value : html;
			}
		}

		// that markup's text: tags left out, character references decoded
		public string innerText
		{
			get { return WebUtility.HtmlDecode(Regex.Replace(innerHTML, @"<[^>]*>", "")); }
		}
	}
}
