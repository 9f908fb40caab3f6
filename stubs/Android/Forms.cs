// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init sets the platform services, the
// activity hosts the Forms application, and WebViewRenderer joins a Forms WebView to the
// Android.Webkit.WebView stand-in. The screen itself is drawn as text by Screen.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using AndroidStub;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	/// <summary>Names the renderer (target) that shows views of a Forms type (handler).</summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
			View = handler;
			Renderer = target;
		}

		internal Type View { get; private set; }
		internal Type Renderer { get; private set; }
	}

	public static class Forms
	{
		public static Context Context { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			Device.PlatformServices = new PlatformServices();
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			DependencyService.Register<IDeserializer, PropertiesDeserializer>();
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }

		protected void LoadApplication(Application application)
		{
			Screen.Attach(application);
		}

		public override void OnBackPressed()
		{
			if (!Screen.SendBackButtonPressed())
			{
				base.OnBackPressed();
			}
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; private set; }
		public TElement NewElement { get; private set; }
	}

	/// <summary>Shows a Forms WebView in an Android web view and reports its navigations.</summary>
	public class WebViewRenderer : IWebViewDelegate
	{
		public const string AssetBaseUrl = "file:///android_asset/";

		public WebViewRenderer(Context context) { }

		public WebView Element { get; private set; }
		public global::Android.Webkit.WebView Control { get; private set; }

		private WebNavigationEvent _eventState = WebNavigationEvent.NewPage;

		protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e) { }

		internal void SetElement(WebView element)
		{
			Element = element;
			Control = new global::Android.Webkit.WebView(Forms.Context);
			Control.SetWebViewClient(new FormsWebViewClient(this));
			OnElementChanged(new ElementChangedEventArgs<WebView>(null, element));

			element.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == WebView.SourceProperty.PropertyName)
				{
					Load();
				}
			};
			((IWebViewController)element).GoBackRequested += (s, e) =>
			{
				if (Control.CanGoBack())
				{
					_eventState = WebNavigationEvent.Back;
					Control.GoBack();
				}
				UpdateCanGoBack();
			};
			Load();
		}

		private void Load()
		{
			Element.Source?.Load(this);
		}

		public void LoadHtml(string html, string baseUrl)
		{
			_eventState = WebNavigationEvent.NewPage;
			Control.LoadDataWithBaseURL(baseUrl ?? AssetBaseUrl, html, "text/html", "UTF-8", null);
		}

		public void LoadUrl(string url)
		{
			if (!SendNavigatingCanceled(url))
			{
				_eventState = WebNavigationEvent.NewPage;
				Control.LoadUrl(url);
			}
		}

		internal bool SendNavigatingCanceled(string url)
		{
			if (Element == null || string.IsNullOrWhiteSpace(url))
			{
				return true;
			}
			if (url == AssetBaseUrl)
			{
				return false;
			}
			var args = new WebNavigatingEventArgs(_eventState, new UrlWebViewSource { Url = url }, url);
			((IWebViewController)Element).SendNavigating(args);
			UpdateCanGoBack();
			return args.Cancel;
		}

		internal void SendNavigated(string url, WebNavigationResult result)
		{
			((IWebViewController)Element).SendNavigated(new WebNavigatedEventArgs(_eventState, new UrlWebViewSource { Url = url }, url, result));
			UpdateCanGoBack();
			_eventState = WebNavigationEvent.NewPage;
		}

		private void UpdateCanGoBack()
		{
			((IWebViewController)Element).CanGoBack = Control.CanGoBack();
		}

		private class FormsWebViewClient : global::Android.Webkit.WebViewClient
		{
			private readonly WebViewRenderer _renderer;
			private bool _failed;

			public FormsWebViewClient(WebViewRenderer renderer) { _renderer = renderer; }

			public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
			{
				return _renderer.SendNavigatingCanceled(url);
			}

			public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
			{
				if (url != AssetBaseUrl && !_failed)
				{
					_renderer.SendNavigated(url, WebNavigationResult.Success);
				}
				_failed = false;
			}

			public override void OnReceivedError(global::Android.Webkit.WebView view, global::Android.Webkit.ClientError errorCode, string description, string failingUrl)
			{
				_renderer.SendNavigated(failingUrl, errorCode == global::Android.Webkit.ClientError.Timeout ? WebNavigationResult.Timeout : WebNavigationResult.Failure);
			}
		}
	}
}

namespace AndroidStub
{
	using Xamarin.Forms.Platform.Android;

	internal class PlatformServices : IPlatformServices
	{
		public bool IsInvokeRequired { get { return !Looper.IsMainThread; } }
		/// <summary>
		/// Always Light, whereas the real platform service follows the device's night mode.
		/// </summary>
		public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }
		public string RuntimePlatform { get { return Device.Android; } }

		public void BeginInvokeOnMainThread(Action action) { Looper.Post(action); }
		public Ticker CreateTicker() { return new TimerTicker(); }
		public Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }
		public string GetHash(string input) { return GetMD5Hash(input); }
		public string GetMD5Hash(string input) { return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2"))); }
		/// <summary>
		/// Every name gives Color.Default, whereas the real service looks the name up among
		/// Android's system colors.
		/// </summary>
		public Color GetNamedColor(string name) { return Color.Default; }
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { return new HttpClient().GetStreamAsync(uri); }
		/// <summary>
		/// Throws here, whereas the real service returns the app's isolated storage.
		/// </summary>
		public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException(); }
		/// <summary>
		/// Only prints the address, whereas the real service opens it in another app.
		/// </summary>
		public void OpenUriAction(Uri uri) { Phone.Print("browser opened: " + uri); }
		public void QuitApplication() { ((global::Android.App.Activity)Forms.Context).Finish(); }
		/// <summary>
		/// Every view measures 100 by 20 here instead of being measured natively.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) { return new SizeRequest(new Size(100, 20)); }

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Large: return 22;
				default: return 17;
			}
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => Looper.Post(() =>
			{
				if (!callback())
				{
					timer.Dispose();
				}
			}), null, interval, interval);
		}

		private class TimerTicker : Ticker
		{
			private Timer _timer;
			/// <summary>
			/// Ticks every 16 ms from a timer posted to the looper, rather than from Android's
			/// animation frame clock as the real ticker does.
			/// </summary>
			protected override void EnableTimer() { _timer = new Timer(_ => Looper.Post(() => SendSignals()), null, 16, 16); }
			protected override void DisableTimer() { _timer?.Dispose(); }
		}
	}

	internal class SystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() { return new ResourceDictionary(); }
	}

	/// <summary>Application.Properties, kept in properties.json under the app-data folder.</summary>
	internal class PropertiesDeserializer : IDeserializer
	{
		private static string FilePath { get { return Path.Combine(Plugins.AppData.Folder, "properties.json"); } }

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			IDictionary<string, object> values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : null;
			return Task.FromResult(values);
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties));
			return Task.FromResult(0);
		}
	}
}
