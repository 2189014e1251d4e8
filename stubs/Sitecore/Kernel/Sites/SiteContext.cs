// Stand-in for the host CMS's sites: the shell site (core, editing master) and the website (master), and switching the context site.
using System;
using Sitecore.Data;
using Sitecore.Data.Managers;
using Sitecore.Globalization;

namespace Sitecore.Sites
{
    public class SiteContext
    {
        public SiteContext(string name, string database, string contentDatabase, string startPath)
        {
            this.Name = name;
            this.Database = Database.GetDatabase(database);
            this.ContentDatabase = Database.GetDatabase(contentDatabase);
            this.StartPath = startPath;
            this.ContentLanguage = LanguageManager.DefaultLanguage;
        }

        public string Name { get; private set; }

        public Database Database { get; set; }

        public Database ContentDatabase { get; private set; }

        public string StartPath { get; private set; }

        public Language ContentLanguage { get; set; }

        public bool DisableFiltering { get; set; }

        public static SiteContext GetSite(string name)
        {
            return SiteContextFactory.GetSiteContext(name);
        }
    }

    public static class SiteContextFactory
    {
        public static SiteContext GetSiteContext(string name)
        {
            // This stub knows only the two site names below; the real factory builds sites from
            // the configured site definitions, and as there, an unknown name gives null.
            switch (name)
            {
                case "shell": return new SiteContext("shell", "core", "master", "/sitecore/content");
                case "website": return new SiteContext("website", "master", "master", "/sitecore/content/Home");
                default: return null;
            }
        }
    }

    public class SiteContextSwitcher : IDisposable
    {
        private readonly SiteContext previous;

        public SiteContextSwitcher(SiteContext site)
        {
            this.previous = Context.Site;
            Context.Site = site;
        }

        public void Dispose()
        {
            Context.Site = this.previous;
        }
    }
}
