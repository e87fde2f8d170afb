// Stand-in for IE's WebBrowser ActiveX control (AxSHDocVw): there is no IE and no COM here.
// Only what Form1 calls. Navigate gets an http URL through the system's proxy setting
// (http_proxy), or reads any other URL as a file path, and raises DocumentComplete later
// from the message loop, as IE did. A page whose script submits its form on load is then
// submitted as IE would. Nothing is rendered.
namespace AxSHDocVw
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Windows.Forms;

	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);

	public class DWebBrowserEvents2_DocumentCompleteEvent
	{
	}

	public class AxWebBrowser : Control, ISupportInitialize
	{
		private SynchronizationContext context;

		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		// the stand-in keeps no state
		public AxHost.State OcxState
		{
			get { return null; }
			set { }
		}

		public string LocationURL { get; private set; }

		public object Document { get; private set; }

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			Load(URL, null);
		}

		private void Load(string url, string post_data)
		{
			if(context == null)
			{
				context = SynchronizationContext.Current as WindowsFormsSynchronizationContext ?? new WindowsFormsSynchronizationContext();
			}
			context.Post(delegate { Complete(url, post_data); }, null);
		}

		private void Complete(string url, string post_data)
		{
			string location = url;
			string html;
			if(url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
			{
				html = Fetch(url, post_data, ref location);
			}
			else
			{
				html = File.ReadAllText(url);
			}
			LocationURL = location;
			Document = new mshtml.HTMLDocumentClass(html);
			if(DocumentComplete != null)
			{
				DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent());
			}

			// the page's script sets document.forms[0].action and submits the form on load
			Match action = Regex.Match(html, @"document\.forms\[0\]\.action\s*=\s*""([^""]*)""");
			Match field = Regex.Match(html, @"<textarea name=""([^""]*)"">\r?\n?(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			if(action.Success & field.Success & html.Contains("document.forms[0].submit()"))
			{
				Load(action.Groups[1].Value, field.Groups[1].Value + "=" + WebUtility.UrlEncode(WebUtility.HtmlDecode(field.Groups[2].Value)));
			}
		}

		private static string Fetch(string url, string post_data, ref string location)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				if(post_data != null)
				{
					byte[] data = Encoding.UTF8.GetBytes(post_data);
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					using(Stream s = request.GetRequestStream())
					{
						s.Write(data, 0, data.Length);
					}
				}
				using(WebResponse response = request.GetResponse())
				using(StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					location = response.ResponseUri.ToString();
					return reader.ReadToEnd();
				}
			}
			catch(WebException e)
			{
				HttpWebResponse response = e.Response as HttpWebResponse;
				if(response != null && response.StatusCode == HttpStatusCode.NotFound)
				{
					return "The page cannot be found: " + url;
				}
				return "The page cannot be displayed: " + url;
			}
		}
	}
}
