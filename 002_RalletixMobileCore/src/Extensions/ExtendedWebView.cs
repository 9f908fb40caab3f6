using System;
using Xamarin.Forms;

namespace Ralletix.Mobile.Core.Extensions
{
    /// <summary>
    /// Web view whose renderer can report navigations together with whether a click caused them.
    /// </summary>
    public class ExtendedWebView : WebView
    {
        public event EventHandler<ExtendedWebViewNavigatingEventArgs> ExtendedNavigating;
    }

    public class ExtendedWebViewNavigatingEventArgs : EventArgs
    {
        public WebNavigatingEventArgs eventArgs;
        public bool fromClick;

        public ExtendedWebViewNavigatingEventArgs(ref WebNavigatingEventArgs e, bool fromClick)
        {
            this.eventArgs = e;
            this.fromClick = fromClick;
        }
    }
}
