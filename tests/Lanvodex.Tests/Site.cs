using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Lanvodex.Api.Authentication;
using Lanvodex.Api.Job;
using Lanvodex.Api.Model;
using Xunit;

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
        /// Runs SQL on the site's queue file; each row's values joined by '|'.
        /// </summary>
        public static List<string> Sql(string sql)
        {
            using (var connection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                connection.ConnectionString = "Data Source=" + Path.Combine(WebRoot, "App_Data", "Lanvodex.db") + ";Default Timeout=10";
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                var rows = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
                    }
                }

                return rows;
            }
        }

        /// <summary>
        /// The site's log so far.
        /// </summary>
        public static string Log()
        {
            using (var reader = new StreamReader(new FileStream(Path.Combine(WebRoot, "..", "site.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Polls every half second until the condition holds, and fails with the message when it does not within the seconds.
        /// </summary>
        public static void Until(Func<bool> done, string what = null, int seconds = 30)
        {
            for (var i = 0; i < seconds * 2 && !done(); i++)
            {
                Thread.Sleep(500);
            }

            Assert.True(done(), what);
        }

        public static OAuthAuthenticationStrategy Auth() => new OAuthAuthenticationStrategy(new AuthApiClient("connector-user", "connector-secret") { ApiGatewayUrl = Cloud });

        /// <summary>
        /// Makes the job in the content project unless it is there (workflow actions send to a job that exists).
        /// </summary>
        public static void Job(string name)
        {
            var jobs = new JobApiClient(Auth(), "content-project");
            if (!jobs.Get(name).Any())
            {
                jobs.Create(new CreateJob { jobName = name });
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
