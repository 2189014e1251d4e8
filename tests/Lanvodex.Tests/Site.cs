using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Lanvodex.Tests
{
    /// <summary>
    /// Talks to the started site and cloud (./run.sh test starts them) the way their users do.
    /// </summary>
    public static class Site
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("LANVODEX_SITE_URL") ?? "http://localhost:5080";

        public static readonly string Cloud = Environment.GetEnvironmentVariable("LANVODEX_CLOUD_URL") ?? "https://localhost:5443";

        private static bool configured;

        /// <summary>
        /// The checkout the tests run in.
        /// </summary>
        public static string Root
        {
            get
            {
                var dir = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "Lanvodex.sln")))
                {
                    dir = dir.Parent;
                }

                return dir.FullName;
            }
        }

        /// <summary>
        /// The started site's web root (run.sh assembles it under LANVODEX_RUN, .run by default).
        /// </summary>
        public static string WebRoot => System.IO.Path.Combine(Root, Environment.GetEnvironmentVariable("LANVODEX_RUN") ?? ".run", "site");

        /// <summary>
        /// Reads the started site's includes into this process, so the connector's code run here (its logger
        /// among it) uses this machine's addresses.
        /// </summary>
        public static void Configure()
        {
            lock (Cloud)
            {
                if (!configured)
                {
                    Sitecore.Configuration.ConfigReader.Load(WebRoot);
                    configured = true;
                }
            }
        }

        public const string Admin = "sitecore\\admin:admin";

        public const string Client = "sitecore\\client:client";

        private static WebClient Open(string user)
        {
            var client = new WebClient { Encoding = Encoding.UTF8 };
            if (user != null)
            {
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user));
            }

            return client;
        }

        public static string Get(string pathAndQuery, string user = Admin)
        {
            using (var client = Open(user))
            {
                return client.DownloadString((pathAndQuery.StartsWith("https://") ? string.Empty : Url) + pathAndQuery.Replace(" ", "%20"));
            }
        }

        public static string Post(string pathAndQuery, NameValueCollection form, string user = Admin)
        {
            using (var client = Open(user))
            {
                return Encoding.UTF8.GetString(client.UploadValues((pathAndQuery.StartsWith("https://") ? string.Empty : Url) + pathAndQuery.Replace(" ", "%20"), form));
            }
        }

        /// <summary>
        /// Sends a command message to the Content Editor for an item, as a ribbon button does.
        /// </summary>
        public static string Command(string itemId, string message, string result = null, string language = "en")
        {
            var form = new NameValueCollection { { "__PARAMETERS", message } };
            if (result != null)
            {
                form.Add("__RESULT", result);
            }

            return Post("/sitecore/shell/Applications/Content Editor.aspx?id=" + Uri.EscapeDataString(itemId) + "&la=" + language, form);
        }
    }
}
