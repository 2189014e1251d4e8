// Stand-in for the CMS's package installer page: /sitecore/admin/InstallPackage.aspx?package=NAME.zip installs that zip of the data folder's packages.
using System.IO;
using System.Web;
using Sitecore.Configuration;
using Sitecore.Install;
using Sitecore.Install.Framework;

namespace SitecoreHost
{
    public class InstallPackagePage : IHttpHandler, ITaskOutput
    {
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var name = Path.GetFileName(context.Request.QueryString["package"] ?? string.Empty);
            var file = Path.Combine(Settings.DataFolder, "packages", name);
            context.Response.ContentType = "text/plain";
            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                context.Response.Write("Package not found: " + name);
                return;
            }

            Installer.InstallPackage(file, this);
            context.Response.Write("Installed " + name);
        }
    }
}
