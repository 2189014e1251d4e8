// Stand-in for the host CMS's Sitecore.IO.FileUtil: maps a site path ("~/temp/x", "/App_Data") to a file path.
using System;
using System.IO;
using System.Web.Hosting;

namespace Sitecore.IO
{
    public static class FileUtil
    {
        public static string MapPath(string path)
        {
            if (HostingEnvironment.IsHosted)
            {
                return HostingEnvironment.MapPath(path) ?? Path.Combine(HostingEnvironment.ApplicationPhysicalPath, path.TrimStart('~', '/'));
            }

            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/'));
        }
    }
}
