/*
 * Before tenant pages load, it seeds the WebView's cookie store for the tenant's address. It sets
 * flags saying the app is in use, which device this is, and whether it can scan. It then replays
 * the stored session cookies.
 */
using Android.Webkit;
using Ralletix.Mobile.App.Droid;
using Ralletix.Mobile.Core;
using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.Shared;
using Xamarin.Forms;

[assembly: Dependency(typeof(CustomCookieManager_Android))]
namespace Ralletix.Mobile.App.Droid
{
    public class CustomCookieManager_Android : ICustomCookieManager
    {
        /// <summary>
        /// Tells the tenant's pages that they run in the app, on which device and with what
        /// features, and restores the stored session.
        /// </summary>
        public void SetAuthCookies()
        {
            string url = UrlHelper.GetTenantUrl();

            // With no tenant address (for example before pairing), no cookie is set at all.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var cookieManager = CookieManager.Instance;
            bool hasCamera = DependencyService.Get<ICameraDetector>().HasCamera();

            cookieManager.SetCookie(url, Constants.UsingAppCookieName + "=true");
            cookieManager.SetCookie(url, Constants.DeviceGuidCookieName + "=" + Settings.DeviceGuid);
            // bool.ToString gives "True" or "False", so it is lower-cased to "true" or "false".
            cookieManager.SetCookie(url, Constants.DeviceScannerAvailable + "=" + hasCamera.ToString().ToLower());
            // Always sent as false on this platform.
            cookieManager.SetCookie(url, Constants.DeviceBiometricsAvailableCookieName + "=false");

            // These settings hold whole cookie strings ("name=value…"), which are passed on
            // unchanged.
            if (!string.IsNullOrEmpty(Settings.AuthCookie))
            {
                cookieManager.SetCookie(url, Settings.AuthCookie);
            }

            if (!string.IsNullOrEmpty(Settings.FCookie))
            {
                cookieManager.SetCookie(url, Settings.FCookie);
            }
        }
    }
}
