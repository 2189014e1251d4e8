// Stand-in for the host CMS's WebUtil: reads the current request's query string.
using System.Web;

namespace Sitecore.Web
{
    public static class WebUtil
    {
        public static string GetQueryString(string key)
        {
            return GetQueryString(key, string.Empty);
        }

        public static string GetQueryString(string key, string defaultValue)
        {
            return (HttpContext.Current == null ? null : HttpContext.Current.Request.QueryString[key]) ?? defaultValue;
        }
    }
}
