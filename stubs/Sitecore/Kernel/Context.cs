// Stand-in for the host CMS's Sitecore.Context: per-request state (HttpContext.Items, else per thread).
using System.Collections;
using System.Web;
using Sitecore.Data;
using Sitecore.Globalization;
using Sitecore.Security.Accounts;
using Sitecore.Sites;

namespace Sitecore
{
    public static class Context
    {
        [System.ThreadStatic]
        private static Hashtable threadItems;

        public static IDictionary Items
        {
            get { return HttpContext.Current != null ? HttpContext.Current.Items : (threadItems ?? (threadItems = new Hashtable())); }
        }

        public static SiteContext Site
        {
            get { return Items["sc_site"] as SiteContext; }
            set { Items["sc_site"] = value; }
        }

        public static Database Database
        {
            get { return Items["sc_database"] as Database ?? (Site == null ? null : Site.Database); }
            set { Items["sc_database"] = value; }
        }

        public static Database ContentDatabase
        {
            get { return Site != null && Site.ContentDatabase != null ? Site.ContentDatabase : Database; }
        }

        public static Language Language
        {
            get { return Items["sc_language"] as Language ?? Data.Managers.LanguageManager.DefaultLanguage; }
            set { Items["sc_language"] = value; }
        }

        public static User User
        {
            get
            {
                var principal = HttpContext.Current == null ? System.Threading.Thread.CurrentPrincipal : HttpContext.Current.User;
                var user = principal as User;
                if (user == null && principal != null && principal.Identity.IsAuthenticated && User.Exists(principal.Identity.Name))
                {
                    user = User.FromName(principal.Identity.Name, true);
                }

                return user ?? Items["sc_user"] as User ?? User.FromName(User.AnonymousName, false);
            }
        }

        public static Sitecore.Web.UI.Sheer.ClientPage ClientPage
        {
            get { return (Sitecore.Web.UI.Sheer.ClientPage)(Items["sc_clientpage"] ?? (Items["sc_clientpage"] = new Sitecore.Web.UI.Sheer.ClientPage())); }
        }

        public static void SetActiveSite(string siteName)
        {
            Site = SiteContextFactory.GetSiteContext(siteName);
        }
    }
}
