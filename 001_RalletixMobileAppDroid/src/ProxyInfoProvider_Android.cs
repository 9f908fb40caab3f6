/*
 * Reads the device's HTTP proxy from Java system properties for the app's HTTP clients.
 */
using System.Net;
using Ralletix.Mobile.App.Droid;
using Ralletix.Mobile.Core;
using Xamarin.Forms;

[assembly: Dependency(typeof(ProxyInfoProvider_Android))]
namespace Ralletix.Mobile.App.Droid
{
    public class ProxyInfoProvider_Android : IProxyInfoProvider
    {
        /// <summary>
        /// The device's HTTP proxy, or null when none is set.
        /// </summary>
        public IWebProxy GetProxySettings()
        {
            string host = Java.Lang.JavaSystem.GetProperty("http.proxyHost");
            string port = Java.Lang.JavaSystem.GetProperty("http.proxyPort");

            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            return new WebProxy(host, string.IsNullOrEmpty(port) ? 80 : int.Parse(port));
        }
    }
}
