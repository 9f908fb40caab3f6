/*
 * Hands a file download to Android's DownloadManager, which saves it into the public Downloads
 * folder. The request carries the WebView's cookies for that address, so it is authenticated like
 * the page that linked to it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Webkit;
using Ralletix.Mobile.App.Droid;
using Ralletix.Mobile.Core;
using Ralletix.Mobile.Core.Extensions;
using Xamarin.Forms;

[assembly: Dependency(typeof(CustomDownloadManager_Android))]
namespace Ralletix.Mobile.App.Droid
{
    public class CustomDownloadManager_Android : ICustomDownloadManager
    {
        /// <summary>
        /// A relative address is on the tenant; the portal session's cookies go with the request.
        /// </summary>
        public void DownloadFromUrl(string url)
        {
            // "files/a.pdf" or "/files/a.pdf" both become the tenant address plus "/files/a.pdf".
            // TrimStart stops a doubled slash.
            if (!url.Contains("://"))
            {
                url = UrlHelper.GetTenantUrl() + "/" + url.TrimStart('/');
            }

            var request = new DownloadManager.Request(Android.Net.Uri.Parse(url));
            request.AddRequestHeader("Cookie", CookieManager.Instance.GetCookie(url));
            // The saved name is the last path segment without the query, e.g.
            // "/files/report.pdf?v=2" gives "report.pdf".
            request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, System.IO.Path.GetFileName(new Uri(url).AbsolutePath));

            var downloadManager = (DownloadManager)Forms.Context.GetSystemService(Context.DownloadService);
            downloadManager.Enqueue(request);
        }
    }
}
