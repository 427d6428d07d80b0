/*
 * Picks the redirect target for the current visitor. It loads the cached redirect records,
 * geolocates the caller's IP through IPAddressHelper, and returns the first record whose ISO list
 * holds the country code, or else the first record with blank codes. When no record yields a
 * non-blank URL, it falls back to the site's configured default page and finally to "/".
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanravia
{
    public class APIIPRedirectRouter : IIPRedirectRouter
    {
        public string Title { get; } = "根据IPGeolocationAPI判断";
        public string GetIPRedirectUrl()
        {
            string redirect = "";
            //查询跳转记录
            IList<Models.IPRedirectList> list = BLL.IPRedirectListManager.GetCacheList();
            if (list != null)
            {
                string ip = IPUrlHelper.GetIP();
                // A loopback caller is looked up by the server's own address, the first item of
                // GetServiceIP, instead.
                if (ip == "127.0.0.1")
                {
                    ip = IPAddressHelper.GetServiceIP().Item1;
                }
                QueryIPAddressResult ipData = IPAddressHelper.GetAddressDataFromIP(ip);
                //响应IP是国家地区进行跳转
                Models.IPRedirectList item = list.FirstOrDefault(m => ("," + m.IsoCodes.Trim(',') + ",").Contains("," + ipData.CountryCode + ","));
                //如果不响应国家地区，则进入全部跳转
                if (item == null)
                {
                    item = list.FirstOrDefault(m => string.IsNullOrWhiteSpace(m.IsoCodes));
                }
                if (item != null)
                {
                    redirect = item.RedirectUrl;
                }
                if (!string.IsNullOrWhiteSpace(redirect))
                {
                    return redirect;
                }
            }
            //查询缺省记录
            WebConfig webConfig = WebConfigManager.GetConfigByCache();
            if (webConfig != null && !string.IsNullOrWhiteSpace(webConfig.DefaultPage))
            {
                // A value starting with "/" or with an http/https scheme is returned as is. Any
                // other value gets a leading "/", so "about.html" becomes "/about.html", while
                // "index.html" in any letter case falls through to "/".
                if (webConfig.DefaultPage.StartsWith("/") || webConfig.DefaultPage.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) || webConfig.DefaultPage.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
                {
                    return webConfig.DefaultPage;
                }
                //缺省页非index.html值才加/
                if (webConfig.DefaultPage.ToLower() != "index.html")
                {
                    return "/" + webConfig.DefaultPage;
                }
            }

            return "/";
        }
    }
}
