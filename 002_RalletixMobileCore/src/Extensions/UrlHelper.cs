/*
 * Normalises the stored tenant address from Settings.BaseUrl into full or host-only forms and
 * edits URLs against it. Bare tenant names are expanded by appending a fixed tenant domain when no
 * known suffix ends the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralletix.Mobile.Core;

namespace Ralletix.Mobile.Core.Extensions
{
    public static class UrlHelper
    {
        private static List<string> DomainSuffix = new List<string>()
        { 
            ".com",
            ".org",
            ".net",
            ".edu",
            ".gov",
            ".mil",
            ".co.uk",
            ".ac.uk",
            ".ac.id",
            ".je",
            ".online"
        };

        public static string GetTenantUrl()
        {
            if(!string.IsNullOrEmpty(Settings.BaseUrl))
            {
                return ForceUrl(Settings.BaseUrl);
            }

            return string.Empty;
        }

        public static string GetTenantUrlWithoutProtocol()
        {
            if (!string.IsNullOrEmpty(Settings.BaseUrl))
            {
                // Only https is stripped; such values are returned without the suffix check, while
                // others go through TryAddSuffix unchanged in scheme.
                if (Settings.BaseUrl.StartsWith("https://"))
                {
                    return Settings.BaseUrl.Substring("https://".Length);
                }

                return TryAddSuffix(Settings.BaseUrl);
            }

            return string.Empty;
        }

        public static string ForceUrl(this string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                if (!str.StartsWith("https://"))
                {
                    str = "https://" + str;
                }

                str = TryAddSuffix(str);

                return str;
            }

            return null;
        }

        public static string TryAddSuffix(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // Matching is a plain string ending, so "site.co.uk" is kept but "site.io" gets
                // the tenant domain appended.
                if(!DomainSuffix.Any(p => url.EndsWith(p)))
                {
                    url += ".tenants.example";
                }

                return url;
            }

            return string.Empty;
        }

        public static string StripBaseUrlFromUrl(string url)
        {
            // The Uri constructor needs an absolute URL here; a host equal to the tenant host
            // reduces it to path and query, e.g. "/docs?id=1".
            var uri = new Uri(url);

            string tenant = GetTenantUrlWithoutProtocol();

            if (uri.Host == tenant)
            {
                url = uri.PathAndQuery;
            }

            return url;
        }

        public static string AddToQueryString(string inputUrl, string queryParams)
        {
            var tenant = inputUrl;

            // The tenant prefix is only used to let Uri parse relative input; the returned string
            // is still built from inputUrl, e.g. "/page" plus "x=1" gives "/page?x=1".
            if (!tenant.StartsWith(GetTenantUrl()))
            {
                tenant = GetTenantUrl() + tenant;
            }

            var uri = new Uri(tenant);

            if (string.IsNullOrEmpty(uri.Query))
            {
                return inputUrl + "?" + queryParams;
            }

            return inputUrl + "&" + queryParams;
        }

    }
}
