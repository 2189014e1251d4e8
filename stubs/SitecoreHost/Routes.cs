// Stand-in for the CMS's own shell pages: which host handler answers which URL of the CMS.
using System;
using System.Web;

namespace SitecoreHost
{
    public static class Routes
    {
        /// <summary>
        /// The CMS's own pages (Content Editor, Sheer host, renderer, media, ...) are handlers of this host;
        /// a route whose handler type is not there yet answers as before.
        /// </summary>
        public static IHttpHandler Find(HttpRequest request)
        {
            var path = request.Path.ToLowerInvariant();
            string type = null;
            if (path == "/sitecore/shell/applications/content editor.aspx")
            {
                type = "SitecoreHost.ContentEditorPage";
            }
            else if (path == "/sitecore/client/applications/experienceeditor/ribbon.aspx")
            {
                type = "SitecoreHost.ExperienceEditorRibbon";
            }
            else if (path == "/sitecore/shell/default.aspx")
            {
                type = "SitecoreHost.SheerHost";
            }
            else if (path == "/sitecore/admin/installpackage.aspx")
            {
                type = "SitecoreHost.InstallPackagePage";
            }
            else if (path.StartsWith("/~/media/") || path.StartsWith("/~/icon/"))
            {
                type = "SitecoreHost.MediaHandler";
            }
            else if ((path == "/" || path == "/default.aspx") && request.QueryString["sc_itemid"] != null)
            {
                type = "SitecoreHost.PreviewRenderer";
            }

            var handler = type == null ? null : Type.GetType(type);
            return handler == null ? null : (IHttpHandler)Activator.CreateInstance(handler);
        }
    }
}
