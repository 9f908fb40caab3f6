namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Platform contract that applies authentication cookies to the platform's cookie storage.
    /// </summary>
    public interface ICustomCookieManager
    {
        void SetAuthCookies();
    }
}
