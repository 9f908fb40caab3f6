// Stand-in for Android.Webkit: a web view that loads pages over HTTP(S) with the device's cookie
// jar, following each redirect through its WebViewClient, keeping history, and offering link
// clicks and file inputs to the user (Phone.cs). It does not run scripts or draw pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using AndroidStub;

namespace Android.Webkit
{
	public interface IValueCallback
	{
		void OnReceiveValue(object value);
	}

	/// <summary>
	/// Only these four of Android's WebViewClient error codes exist here; Android defines more,
	/// such as host lookup failure, and any failure other than a timeout or a bad scheme is
	/// reported here as Connect.
	/// </summary>
	public enum ClientError { Unknown = -1, Connect = -6, Timeout = -8, UnsupportedScheme = -10 }

	public class WebViewClient
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
	}

	public class WebChromeClient
	{
		public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) { return false; }

		public abstract class FileChooserParams
		{
			public abstract Intent CreateIntent();

			public static Android.Net.Uri[] ParseResult(int resultCode, Intent data)
			{
				return resultCode == (int)Android.App.Result.Ok && data != null && data.Data != null ? new[] { data.Data } : null;
			}
		}
	}

	internal class FileInputParams : WebChromeClient.FileChooserParams
	{
		/// <summary>
		/// An empty intent is returned, unlike Android, whose CreateIntent builds a content-picking
		/// intent from the input's accepted types.
		/// </summary>
		public override Intent CreateIntent() { return new Intent(); }
	}

	public class CookieManager
	{
		public static CookieManager Instance { get; } = new CookieManager();
		internal readonly CookieContainer Container = new CookieContainer();

		public void SetCookie(string url, string value) { Container.SetCookies(new System.Uri(url), value); }
		public string GetCookie(string url) { return Container.GetCookieHeader(new System.Uri(url)); }
	}

	public class WebView : Android.Views.View
	{
		private WebViewClient _client = new WebViewClient();
		private WebChromeClient _chromeClient = new WebChromeClient();
		private readonly List<string> _history = new List<string>();
		private int _generation;
		// Like Android's, a file input opens no new chooser until the last chooser's callback has been answered.
		private bool _choosing;

		public WebView(Context context) : base(context) { }

		public string Url { get; private set; }
		public string Title { get; private set; }
		internal string Html { get; private set; }

		public void SetWebViewClient(WebViewClient client) { _client = client; }
		public void SetWebChromeClient(WebChromeClient client) { _chromeClient = client; }
		public bool CanGoBack() { return _history.Count > 1; }

		public void GoBack()
		{
			if (CanGoBack())
			{
				_history.RemoveAt(_history.Count - 1);
				Fetch(_history[_history.Count - 1], null, false);
			}
		}

		public void LoadUrl(string url) { Fetch(url, null, true); }

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			// The mimeType, encoding and historyUrl arguments are ignored, and no history entry is
			// added, unlike Android, which records historyUrl in the back list.
			_generation++;
			Show(baseUrl, data);
			_client.OnPageFinished(this, baseUrl);
		}

		internal IEnumerable<KeyValuePair<string, string>> Links
		{
			get
			{
				return Regex.Matches(Html ?? "", "<a[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
					.Select(m => new KeyValuePair<string, string>(Text(m.Groups[2].Value), WebUtility.HtmlDecode(m.Groups[1].Value)));
			}
		}

		internal bool HasFileInput
		{
			get { return Regex.IsMatch(Html ?? "", "<input[^>]*type=\"file\"", RegexOptions.IgnoreCase); }
		}

		internal static string Text(string html)
		{
			html = Regex.Replace(html, "<(style|title)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			return WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]+>", " "), "\\s+", " ").Trim());
		}

		/// <summary>The user clicks a link: the client may take it over, otherwise it loads here.</summary>
		internal void Click(string href)
		{
			string url = href.Contains("://") || Url == null ? href : new System.Uri(new System.Uri(Url), href).ToString();
			if (!_client.ShouldOverrideUrlLoading(this, url))
			{
				Fetch(url, null, true);
			}
		}

		/// <summary>The user picks a file for the page's file input.</summary>
		internal void ChooseFile(string path)
		{
			if (_choosing)
			{
				Phone.Print("file chooser: the page still waits for the last choice");
				return;
			}
			Phone.ChosenFile = path;
			_choosing = true;
			if (!_chromeClient.OnShowFileChooser(this, new UploadCallback(this), new FileInputParams()))
			{
				_choosing = false;
				Phone.ChosenFile = null;
				Phone.Print("file chooser: not available");
			}
		}

		private class UploadCallback : IValueCallback
		{
			private readonly WebView _view;
			public UploadCallback(WebView view) { _view = view; }

			public void OnReceiveValue(object value)
			{
				_view._choosing = false;
				var files = value as Android.Net.Uri[];
				if (files == null || files.Length == 0)
				{
					Phone.Print("file chooser: nothing chosen");
					return;
				}
				// Unlike Android, where the page decides what to do with the chosen file, this
				// callback posts the first chosen file at once, as a multipart field named file,
				// to the action of the first form in the page.
				var match = Regex.Match(_view.Html, "<form[^>]*action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
				string path = new System.Uri(files[0].ToString()).LocalPath;
				var content = new MultipartFormDataContent();
				content.Add(new ByteArrayContent(File.ReadAllBytes(path)), "file", Path.GetFileName(path));
				_view.Fetch(new System.Uri(new System.Uri(_view.Url), match.Groups[1].Value).ToString(), content, true);
			}
		}

		private void Show(string url, string html)
		{
			Url = url;
			Html = html;
			var title = Regex.Match(html ?? "", "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : null;
		}

		/// <summary>
		/// Loads url (posting content when given) on a worker; each redirect is offered to the
		/// client on the main thread, which may cancel it.
		/// </summary>
		private void Fetch(string url, HttpContent content, bool addToHistory)
		{
			int generation = ++_generation;
			Task.Run(() =>
			{
				try
				{
					var handler = new HttpClientHandler { CookieContainer = CookieManager.Instance.Container, AllowAutoRedirect = false };
					var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(20) };
					string current = url;
					while (true)
					{
						if (!current.StartsWith("http://") && !current.StartsWith("https://"))
						{
							throw new NotSupportedException("unsupported scheme");
						}
						var response = content == null ? client.GetAsync(current).Result : client.PostAsync(current, content).Result;
						content = null;
						if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
						{
							string next = new System.Uri(new System.Uri(current), response.Headers.Location).ToString();
							bool cancelled = false;
							Looper.Main.Send(_ => cancelled = generation != _generation || _client.ShouldOverrideUrlLoading(this, next), null);
							if (cancelled)
							{
								return;
							}
							current = next;
							continue;
						}
						string html = response.Content.ReadAsStringAsync().Result;
						// An HTTP error status ends as OnReceivedError with Connect and the error
						// page is not shown, unlike Android, which shows the response body and
						// reports HTTP errors through a separate callback.
						if (!response.IsSuccessStatusCode)
						{
							throw new HttpRequestException("HTTP " + (int)response.StatusCode);
						}
						Looper.Post(() =>
						{
							if (generation == _generation)
							{
								if (addToHistory)
								{
									_history.Add(current);
								}
								Show(current, html);
								_client.OnPageFinished(this, current);
							}
						});
						return;
					}
				}
				catch (Exception e)
				{
					var inner = e is AggregateException ? e.InnerException : e;
					var error = inner is TaskCanceledException ? ClientError.Timeout : inner is NotSupportedException ? ClientError.UnsupportedScheme : ClientError.Connect;
					Looper.Post(() =>
					{
						if (generation == _generation)
						{
							_client.OnReceivedError(this, error, inner.Message, url);
						}
					});
				}
			});
		}
	}
}
