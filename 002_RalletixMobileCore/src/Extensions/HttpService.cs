using System.Net.Http;
using Xamarin.Forms;

namespace Ralletix.Mobile.Core.Extensions
{
    /// <summary>
    /// Creates the HTTP clients that talk to the tenant, through the device's proxy when it has one.
    /// </summary>
    public class HttpService
    {
        public HttpClient CreateHttpClient()
        {
            var handler = new HttpClientHandler();
            var proxy = DependencyService.Get<IProxyInfoProvider>()?.GetProxySettings();

            if (proxy != null)
            {
                handler.Proxy = proxy;
                handler.UseProxy = true;
            }

            return new HttpClient(handler);
        }
    }
}
