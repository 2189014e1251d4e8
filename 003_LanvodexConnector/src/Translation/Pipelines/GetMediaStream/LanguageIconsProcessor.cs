/*
 * Swaps a media request's output for a language icon when the request carries a languageIcon
 * custom option. The icon is loaded from a zipped icon archive, turned grey pixel by pixel when a
 * disabled option is also present, and re-encoded as PNG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Sitecore.Collections;
using Sitecore.Data.Items;
using Sitecore.Resources;
using Sitecore.Resources.Media;

namespace Lanvodex.Connector.Translation.Pipelines.GetMediaStream
{
    public class LanguageIconsProcessor
    {
        private const string LanguageIconParameter = "languageIcon";
        private const string DisabledParameter = "disabled";
        private const string IconExtension = "png";

        /// <summary>
        /// Leaves args untouched when there is no languageIcon option, or no archive holds the icon,
        /// so the normal media output stands.
        /// </summary>
        public static void Process(GetMediaStreamPipelineArgs args)
        {
            if (args.Options.CustomOptions[LanguageIconParameter] != null)
            {
                var zippedStream = GetZippedStream(args.Options.CustomOptions[LanguageIconParameter]);
                if (zippedStream == null)
                {
                    return;
                }

                using (zippedStream)
                using (var icon = (Bitmap)Image.FromStream(zippedStream))
                {
                    if (args.Options.CustomOptions[DisabledParameter] != null)
                    {
                        for (int i = 0; i < icon.Width; i++)
                        {
                            for (int j = 0; j < icon.Height; j++)
                            {
                                Color pixel = icon.GetPixel(i, j);
                                // Weighted channel sum: R=100, G=200, B=50 gives 30 + 118 + 5.5 =
                                // 153.5, which the cast truncates to 153.
                                int grey = (int)((pixel.R * 0.30) + (pixel.G * 0.59) + (pixel.B * 0.11));
                                // Keeping the original alpha preserves the icon's transparent edges.
                                Color greyPixel = Color.FromArgb(pixel.A, grey, grey, grey);

                                icon.SetPixel(i, j, greyPixel);
                            }
                        }
                    }

                    MemoryStream iconStream = new MemoryStream();
                    icon.Save(iconStream, ImageFormat.Png);

                    args.OutputStream = new MediaStream(iconStream, IconExtension, args.MediaData.MediaItem);
                }
            }
        }

        private static Stream GetZippedStream(string url)
        {
            // Finds which zip archive holds the icon for this URL, and returns null when none is
            // found.
            var zipFile = ZippedIcon.GetZipFile(url);

            if (String.IsNullOrEmpty(zipFile))
            {
                return null;
            }

            return ZippedIcon.GetStream(url, zipFile);
        }
    }
}
