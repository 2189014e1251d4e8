// Stand-in for the host CMS's zipped icons: an icon "set/16x16/name.png" is the entry of that path in sitecore/shell/Themes/Standard/set.zip.
using System;
using System.IO;
using System.IO.Compression;
using System.Web.Hosting;

namespace Sitecore.Resources
{
    public static class ZippedIcon
    {
        public static string GetZipFile(string url)
        {
            var relative = "sitecore/shell/Themes/Standard/" + EntryName(url).Split('/')[0] + ".zip";
            var file = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("/" + relative) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative);
            return File.Exists(file) ? file : null;
        }

        public static Stream GetStream(string url, string zipFile)
        {
            using (var archive = new ZipArchive(File.OpenRead(zipFile)))
            {
                var entry = archive.GetEntry(EntryName(url));
                if (entry == null)
                {
                    return null;
                }

                var stream = new MemoryStream();
                using (var entryStream = entry.Open())
                {
                    entryStream.CopyTo(stream);
                }

                stream.Position = 0;
                return stream;
            }
        }

        private static string EntryName(string url)
        {
            var name = url.TrimStart('/');
            return name.StartsWith("~/icon/") ? name.Substring("~/icon/".Length) : name;
        }
    }
}
