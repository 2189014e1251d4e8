// Stand-in for the CMS's start-up and request handling: loads config, items and users once, runs initialize, schedules the agents, runs httpRequestBegin per request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Diagnostics;
using Sitecore.Pipelines;
using Sitecore.Pipelines.HttpRequest;
using Sitecore.Security.Accounts;

namespace SitecoreHost
{
    public class HostModule : IHttpModule
    {
        private static readonly List<Timer> Timers = new List<Timer>();
        private static bool started;

        public void Init(HttpApplication application)
        {
            lock (Timers)
            {
                if (!started)
                {
                    started = true;
                    Start(HttpRuntime.AppDomainAppPath);
                }
            }

            application.BeginRequest += this.BeginRequest;
        }

        public void Dispose()
        {
        }

        private static void Start(string root)
        {
            // As IIS does, the pool starts with threads enough for requests that wait on the cloud.
            ThreadPool.SetMinThreads(32, 32);
            try
            {
                ConfigReader.Load(root);
                foreach (var name in new[] { "master", "core" })
                {
                    ItemFiles.Load(Database.GetDatabase(name), Directory.GetFiles(Path.Combine(root, "App_Data", "items", name), "*.xml").OrderBy(f => f, StringComparer.Ordinal).ToArray());
                }

                MediaHandler.WriteIcons(root);
                var users = new XmlDocument();
                users.Load(Path.Combine(root, "App_Data", "users.xml"));
                foreach (XmlElement user in users.SelectNodes("/users/user"))
                {
                    User.Create(user.GetAttribute("name"), user.GetAttribute("password"), user.GetAttribute("administrator") == "true", user.SelectNodes("role").Cast<XmlNode>().Select(r => r.InnerText).ToArray());
                }

                CorePipeline.Run("initialize", new PipelineArgs());
                foreach (var agent in ConfigReader.Agents)
                {
                    // Each agent has its own timer, so agents can run at once and a slow run can
                    // overlap the next; Sitecore's scheduler runs agents one at a time on one
                    // thread.
                    Timers.Add(new Timer(_ => RunAgent(agent), null, agent.Interval, agent.Interval));
                }

                Log.Info("Site started from " + root, typeof(HostModule));
            }
            catch (Exception ex)
            {
                Log.Error("Site start failed", ex, typeof(HostModule));
            }
        }

        private static void RunAgent(ScheduledAgent agent)
        {
            var name = agent.Instance.GetType().FullName + "." + agent.Method;
            Log.Info("Job started: " + name, typeof(HostModule));
            try
            {
                agent.Run();
            }
            catch (Exception ex)
            {
                Log.Error("Job failed: " + name, ex, typeof(HostModule));
            }

            Log.Info("Job ended: " + name, typeof(HostModule));
        }

        private void BeginRequest(object sender, EventArgs e)
        {
            var context = ((HttpApplication)sender).Context;
            var header = context.Request.Headers["Authorization"];
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
                if (pair.Length == 2 && User.ValidatePassword(pair[0], pair[1]))
                {
                    context.User = User.FromName(pair[0], true);
                }
            }

            // The site is picked by the /sitecore path prefix alone, not by host name and virtual
            // folder as Sitecore's sites configuration does.
            Sitecore.Context.SetActiveSite(context.Request.Path.StartsWith("/sitecore", StringComparison.OrdinalIgnoreCase) ? "shell" : "website");
            CorePipeline.Run("httpRequestBegin", new HttpRequestArgs(), false);
            var handler = Routes.Find(context.Request);
            if (handler != null)
            {
                context.RemapHandler(handler);
            }
        }
    }
}
