// Stand-in for the CMS's media handler: /~/media/<path under the media library>.ashx through getMediaStream (custom options
// from the query), /~/icon/<set>/<size>/<name> from the icon zips, which start-up fills with blank placeholder PNGs.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.Pipelines;
using Sitecore.Resources;
using Sitecore.Resources.Media;

namespace SitecoreHost
{
    public class MediaHandler : IHttpHandler
    {
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var path = context.Request.Path;
            Stream stream;
            string extension;
            if (path.StartsWith("/~/icon/"))
            {
                var zip = ZippedIcon.GetZipFile(path);
                stream = zip == null ? null : ZippedIcon.GetStream(path, zip);
                extension = Path.GetExtension(path).TrimStart('.');
            }
            else
            {
                var name = path.Substring("/~/media/".Length);
                // Media is found by path only; an ID-based media URL, which Sitecore also
                // resolves, gets a 404.
                var item = Factory.GetDatabase("master").GetItem("/sitecore/media library/" + name.Substring(0, name.Length - Path.GetExtension(name).Length));
                var output = item == null ? null : Output(new MediaItem(item), context.Request);
                stream = output == null ? null : output.Stream;
                extension = output == null ? null : output.Extension;
            }

            if (stream == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            // Content type follows the extension alone; Sitecore's media handler sends the media
            // item's stored MIME type.
            context.Response.ContentType = MimeMapping.GetMimeMapping("media." + extension);
            stream.Position = 0;
            stream.CopyTo(context.Response.OutputStream);
        }

        private static MediaStream Output(MediaItem item, HttpRequest request)
        {
            var options = new MediaOptions();
            foreach (var key in request.QueryString.AllKeys.Where(k => k != null))
            {
                // Every key, including w or h, goes into CustomOptions; Sitecore reads such known
                // keys into MediaOptions' own properties.
                options.CustomOptions.Add(key, request.QueryString[key]);
            }

            var args = new GetMediaStreamPipelineArgs(new MediaData(item), options);
            CorePipeline.Run("getMediaStream", args, false);
            return args.OutputStream ?? MediaManager.GetMedia(item).GetStream();
        }

        /// <summary>
        /// Writes sitecore/shell/Themes/Standard/<set>.zip under the web root with a coloured 16x16 PNG for each icon the site
        /// names: the languages' icons, the generic flag and the pencil.
        /// </summary>
        public static void WriteIcons(string root)
        {
            var icons = Factory.GetDatabase("master").GetItem("/sitecore/system/Languages").Children.Select(l => l["__Icon"])
                .Concat(new[] { "Flags/16x16/flag_generic.png", "people/16x16/pencil.png" }).Where(i => i != string.Empty).Distinct();
            foreach (var set in icons.GroupBy(i => i.Split('/')[0]))
            {
                var file = Path.Combine(root, "sitecore", "shell", "Themes", "Standard", set.Key + ".zip");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var zip = new ZipArchive(File.Create(file), ZipArchiveMode.Create))
                {
                    foreach (var icon in set)
                    {
                        var sum = icon.Sum(c => c);
                        using (var bitmap = new Bitmap(16, 16))
                        using (var graphics = Graphics.FromImage(bitmap))
                        using (var entry = zip.CreateEntry(icon).Open())
                        {
                            graphics.Clear(Color.FromArgb(sum * 7 % 256, sum * 13 % 256, sum * 29 % 256));
                            var png = new MemoryStream();
                            bitmap.Save(png, ImageFormat.Png);
                            png.WriteTo(entry);
                        }
                    }
                }
            }
        }
    }
}
