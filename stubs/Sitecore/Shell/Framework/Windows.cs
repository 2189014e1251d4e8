// Stand-in for the host CMS's shell window manager: opening an application reports the URL of its item in core.
using Sitecore.Configuration;
using Sitecore.Web.UI.Sheer;

namespace Sitecore.Shell.Framework
{
    public static class Windows
    {
        public static void RunApplication(string name)
        {
            var application = Factory.GetDatabase("core").Items["/sitecore/content/Applications/" + name];
            if (application == null)
            {
                SheerResponse.Alert("Application not found: " + name);
                return;
            }

            SheerResponse.Record("runApplication", application["Url"]);
        }
    }
}
