/*
 * Renders ExtendedWebView with a chrome client that answers a page's file input. It stores the
 * WebView's callback on MainActivity and starts a chooser for the requested file types.
 */
using Android.Content;
using Android.Webkit;
using Ralletix.Mobile.App.Droid;
using Ralletix.Mobile.Core.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedWebView), typeof(ExtendedWebViewRenderer))]
namespace Ralletix.Mobile.App.Droid
{
    /// <summary>
    /// Lets a page's file input open the file chooser; MainActivity.OnActivityResult hands the
    /// chosen file back through mUploadMessage.
    /// </summary>
    public class ExtendedWebViewRenderer : WebViewRenderer
    {
        public ExtendedWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // NewElement is null when the renderer is detached, so the client is only set while
            // attached.
            if (e.NewElement != null)
            {
                // This requires the current Forms context to be MainActivity; another activity
                // would throw here.
                Control.SetWebChromeClient(new FileChooserWebChromeClient((MainActivity)Forms.Context));
            }
        }

        private class FileChooserWebChromeClient : WebChromeClient
        {
            private readonly MainActivity _activity;

            public FileChooserWebChromeClient(MainActivity activity)
            {
                _activity = activity;
            }

            public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
            {
                // A second request replaces any callback still pending.
                _activity.mUploadMessage = filePathCallback;
                _activity.StartActivityForResult(Intent.CreateChooser(fileChooserParams.CreateIntent(), null), MainActivity.FILECHOOSER_RESULTCODE);
                // true tells the WebView the app now owns the callback and will answer it.
                return true;
            }
        }
    }
}
