/*
 * Shows help as an HTML page loaded from an embedded resource, with a localized help string
 * formatted into it, inside a web view. A semi-transparent overlay with a spinner sits on top of
 * the web view. The constructor builds both layers and then queues one main-thread callback that
 * sets the page content and hides the overlay.
 */
using XForms = Xamarin.Forms;
using Ralletix.Mobile.Shared;
using System.Reflection;
using Ralletix.Mobile.Core.Language;
using Xamarin.Forms;
using System.IO;

namespace Ralletix.Mobile.Core
{
    public class HelpScreen : ContentPage
    {
        /// <summary>
        /// Dimmed overlay that holds the spinner. It is hidden in the same callback that installs
        /// the page content.
        /// </summary>
        private AbsoluteLayout _loaderWrapper;

        public HelpScreen()
        {
            NavigationPage.SetHasNavigationBar(this, true);
            AbsoluteLayout mainLayout = new AbsoluteLayout();

            var hIndic = new ActivityIndicator
            {
                IsRunning = true
            };

            _loaderWrapper = new AbsoluteLayout
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.7)
            };

            // PositionProportional with 0.5, 0.5 centres the spinner, and AutoSize keeps it at its
            // natural size.
            _loaderWrapper.Children.Add(hIndic, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

            var helpWebView = new WebView
            {
                Source = GetSource()
            };

            mainLayout.Children.Add(helpWebView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);
            // The overlay is added after the web view so it draws above it. Both use
            // SizeProportional 1x1 to fill the page.
            mainLayout.Children.Add(_loaderWrapper, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);

            // Setting the content and hiding the overlay run together in a single queued
            // main-thread callback.
            Device.BeginInvokeOnMainThread(delegate
            {
                Content = mainLayout;
                _loaderWrapper.IsVisible = false;
            });
        }

        /// <summary>
        /// The resource name must match the embedded resource's full name. string.Format replaces
        /// {0} with the help text, so any literal braces in the HTML, such as CSS, must be doubled
        /// or Format throws.
        /// </summary>
        private HtmlWebViewSource GetSource()
        {
            Stream stream = typeof(HelpScreen).GetTypeInfo().Assembly.GetManifestResourceStream("Ralletix.Mobile.Core.Pages.HelpPage.html");
            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            text = string.Format(text, new object[] {
                Strings.HelpTextHtml
            });

            return new HtmlWebViewSource() { Html = text };
        }
    }
}
