using System.Net;

namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Platform contract that returns the device's proxy settings for use in network requests.
    /// </summary>
    public interface IProxyInfoProvider
    {
        IWebProxy GetProxySettings();
    }
}
