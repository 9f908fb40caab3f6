// Part of the device stand-in: draws the Forms pages as text (title, toolbar, labels, entries,
// buttons, web view, loader, alert), enables each shown page as a platform would, and finds what
// the user taps or types into.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace AndroidStub
{
	public static class Screen
	{
		private static readonly PropertyInfo _isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled");
		private static readonly ConditionalWeakTable<WebView, WebViewRenderer> _renderers = new ConditionalWeakTable<WebView, WebViewRenderer>();
		private static readonly List<AlertArguments> _alerts = new List<AlertArguments>();
		private static Application _application;
		private static Page _shownPage;
		private static string _last;

		public static string Text { get; private set; } = string.Empty;

		internal static void Attach(Application application)
		{
			_application = application;
			// Forms' Android platform answers this alert message by showing a dialog, but here
			// each alert is only queued; Draw shows the first one as text, and Tap or
			// SendBackButtonPressed answers it.
			MessagingCenter.Subscribe<Page, AlertArguments>(application, Page.AlertSignalName, (page, args) => _alerts.Add(args));
		}

		private static IEnumerable<Page> Roots
		{
			get
			{
				var main = _application?.MainPage;
				if (main == null)
				{
					return Enumerable.Empty<Page>();
				}
				return new[] { main }.Concat(main.Navigation.ModalStack);
			}
		}

		private static IEnumerable<Page> Expand(Page page)
		{
			yield return page;
			var nav = page as NavigationPage;
			if (nav != null)
			{
				foreach (var child in nav.Navigation.NavigationStack)
				{
					yield return child;
				}
			}
		}

		internal static Page TopPage
		{
			get
			{
				var root = Roots.LastOrDefault();
				var nav = root as NavigationPage;
				return nav != null ? nav.CurrentPage : root;
			}
		}

		private static IEnumerable<Element> Visible(Element element)
		{
			var visual = element as VisualElement;
			if (visual != null && !visual.IsVisible)
			{
				yield break;
			}
			yield return element;
			foreach (var child in ((IElementController)element).LogicalChildren)
			{
				foreach (var e in Visible(child))
				{
					yield return e;
				}
			}
		}

		internal static WebViewRenderer RendererOf(WebView view)
		{
			WebViewRenderer renderer;
			return _renderers.TryGetValue(view, out renderer) ? renderer : null;
		}

		/// <summary>
		/// Enables every page that is shown (so pending alerts appear), gives each web view its
		/// renderer, sends appearing to a newly shown page, then prints the screen if it changed.
		/// </summary>
		public static void Refresh()
		{
			foreach (var page in Roots.SelectMany(Expand).ToList())
			{
				if (!page.IsPlatformEnabled)
				{
					_isPlatformEnabled.SetValue(page, true);
				}
				foreach (var view in Visible(page).OfType<WebView>())
				{
					if (RendererOf(view) == null)
					{
						var renderer = CreateRenderer(view);
						_renderers.Add(view, renderer);
						// Only web views get a renderer here; labels, entries, buttons and every
						// other element have none, unlike Forms' Android platform, which gives
						// each visual element its renderer.
						renderer.SetElement(view);
					}
				}
			}

			var top = TopPage;
			if (top != _shownPage)
			{
				((IPageController)_shownPage)?.SendDisappearing();
				_shownPage = top;
				((IPageController)top)?.SendAppearing();
			}

			Text = Draw();
			if (Text != _last)
			{
				_last = Text;
				Phone.Print("---- screen ----\n" + Text);
			}
		}

		/// <summary>The renderer that an ExportRenderer attribute names for the view's type, or the default.</summary>
		private static WebViewRenderer CreateRenderer(WebView view)
		{
			var exports = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>())
				.Where(a => a.View.IsAssignableFrom(view.GetType()) && typeof(WebViewRenderer).IsAssignableFrom(a.Renderer))
				.OrderByDescending(a => Depth(a.View));
			var type = exports.Select(a => a.Renderer).FirstOrDefault() ?? typeof(WebViewRenderer);
			return (WebViewRenderer)Activator.CreateInstance(type, Forms.Context);
		}

		private static int Depth(Type type)
		{
			int depth = 0;
			for (; type != null; type = type.BaseType)
			{
				depth++;
			}
			return depth;
		}

		private static string Draw()
		{
			var lines = new List<string>();
			var top = TopPage;
			if (top == null)
			{
				return string.Empty;
			}
			lines.Add("page: " + top.GetType().Name + (string.IsNullOrEmpty(top.Title) ? "" : " \"" + top.Title + "\""));
			if (top.ToolbarItems.Count > 0)
			{
				lines.Add("toolbar: " + string.Join(" ", top.ToolbarItems.Select(t => "[" + t.Text + "]")));
			}
			int entry = 0;
			foreach (var e in Visible(top))
			{
				if (e is Label && !string.IsNullOrEmpty(((Label)e).Text))
				{
					lines.Add("label: " + ((Label)e).Text);
				}
				else if (e is Entry)
				{
					lines.Add("entry " + (++entry) + ": " + ((Entry)e).Text);
				}
				else if (e is Button)
				{
					lines.Add("button: [" + ((Button)e).Text + "]");
				}
				else if (e is ActivityIndicator && ((ActivityIndicator)e).IsRunning)
				{
					lines.Add("loader");
				}
				else if (e is WebView)
				{
					DrawWebView(RendererOf((WebView)e), lines);
				}
			}
			if (ZXing.Mobile.MobileBarcodeScanner.Active != null)
			{
				lines.Add("camera: scanning (point it at a code with: camera <image.png>)");
				foreach (var b in ZXing.Mobile.MobileBarcodeScanner.Active.OverlayButtons)
				{
					lines.Add("button: [" + b.Text + "]");
				}
			}
			var alert = _alerts.FirstOrDefault();
			if (alert != null)
			{
				lines.Add("alert: " + alert.Title + ": " + alert.Message + " " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
			}
			return string.Join("\n", lines);
		}

		private static void DrawWebView(WebViewRenderer renderer, List<string> lines)
		{
			var control = renderer?.Control;
			if (control == null || control.Html == null)
			{
				return;
			}
			lines.Add("web: " + (control.Url == WebViewRenderer.AssetBaseUrl ? "(page)" : control.Url) + (control.Title == null ? "" : " \"" + control.Title + "\""));
			string text = global::Android.Webkit.WebView.Text(System.Text.RegularExpressions.Regex.Replace(control.Html, "<a .*?</a>", "", System.Text.RegularExpressions.RegexOptions.Singleline));
			if (text.Length > 0)
			{
				lines.Add("web text: " + (text.Length > 300 ? text.Substring(0, 300) + "..." : text));
			}
			foreach (var link in control.Links)
			{
				lines.Add("link: [" + link.Key + "] " + link.Value);
			}
			if (control.HasFileInput)
			{
				lines.Add("file input (choose a file with: upload <path>)");
			}
		}

		/// <summary>The web view the user sees: the top page's, else the main page's.</summary>
		internal static global::Android.Webkit.WebView ShownWebView
		{
			get
			{
				var top = TopPage;
				var page = top != null && Visible(top).OfType<WebView>().Any() ? top : _application?.MainPage;
				var view = page == null ? null : Visible(page).OfType<WebView>().LastOrDefault();
				return view == null ? null : RendererOf(view)?.Control;
			}
		}

		/// <summary>Taps what shows the text: an alert button, the scanner's overlay, a toolbar item or a button.</summary>
		internal static bool Tap(string text)
		{
			Func<string, bool> same = t => string.Equals(t, text, StringComparison.OrdinalIgnoreCase);
			var alert = _alerts.FirstOrDefault();
			if (alert != null)
			{
				if (same(alert.Accept) || same(alert.Cancel))
				{
					_alerts.Remove(alert);
					alert.SetResult(same(alert.Accept));
					return true;
				}
				return false;
			}
			var scanner = ZXing.Mobile.MobileBarcodeScanner.Active;
			if (scanner != null)
			{
				var overlayButton = scanner.OverlayButtons.FirstOrDefault(b => same(b.Text));
				overlayButton?.PerformClick();
				return overlayButton != null;
			}
			var top = TopPage;
			var item = top.ToolbarItems.FirstOrDefault(t => same(t.Text));
			if (item != null)
			{
				((IMenuItemController)item).Activate();
				return true;
			}
			var button = Visible(top).OfType<Button>().FirstOrDefault(b => same(b.Text));
			if (button != null)
			{
				((IButtonController)button).SendClicked();
				return true;
			}
			return false;
		}

		internal static bool Type(int index, string text)
		{
			var entry = Visible(TopPage).OfType<Entry>().Skip(index - 1).FirstOrDefault();
			if (entry != null)
			{
				entry.Text = text;
			}
			return entry != null;
		}

		/// <summary>Back goes to the top page, as Forms' Android platform sends it.</summary>
		internal static bool SendBackButtonPressed()
		{
			if (_alerts.Count > 0)
			{
				var alert = _alerts[0];
				_alerts.RemoveAt(0);
				alert.SetResult(false);
				return true;
			}
			var root = Roots.LastOrDefault();
			return root != null && root.SendBackButtonPressed();
		}
	}
}
