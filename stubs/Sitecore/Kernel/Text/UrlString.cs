// Stand-in for the host CMS's Sitecore.Text.UrlString: a URL whose query parameters can be read and set.
using System.Linq;
using System.Web;

namespace Sitecore.Text
{
    public class UrlString
    {
        private readonly string path;
        private readonly System.Collections.Specialized.NameValueCollection parameters;

        public UrlString(string url)
        {
            var query = url.IndexOf('?');
            this.path = query < 0 ? url : url.Substring(0, query);
            this.parameters = HttpUtility.ParseQueryString(query < 0 ? string.Empty : url.Substring(query + 1));
        }

        public string this[string key]
        {
            get { return this.parameters[key]; }
            set { this.parameters[key] = value; }
        }

        public override string ToString()
        {
            var query = string.Join("&", this.parameters.AllKeys.Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(this.parameters[k])));
            return query.Length == 0 ? this.path : this.path + "?" + query;
        }
    }
}
