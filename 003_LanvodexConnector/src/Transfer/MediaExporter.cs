/*
 * Exports a media item's binary content for translation by copying its blob to a uniquely named
 * file under ~/temp and returning that path. The item counts as translatable only when its Blob
 * field is versioned rather than shared and its extension is in the profile's supported formats.
 * Without a profile, no format is supported.
 */
using System;
using System.IO;
using System.Linq;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.IO;
using Sitecore.Resources.Media;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Transfer
{
    public class MediaExporter : ITranslationDataExporter
    {
        private readonly Item sourceItem;

        public MediaExporter(Item sourceItem)
        {
            Assert.IsNotNull(sourceItem, "sourceItem cannot be null");
            this.sourceItem = sourceItem;
        }

        public virtual string GetFilePath()
        {
            // The GUID prefix keeps repeated exports of the same item from overwriting each other,
            // and the media extension is kept.
            return FileUtil.MapPath(string.Format("~/temp/{0}_{1}.{2}", Guid.NewGuid(), sourceItem.ID, new MediaItem(sourceItem).Extension));
        }

        public string Export()
        {
            // The stream's Length must be known up front, because it sizes both the file and the
            // buffer.
            using (Stream mediaStream = MediaManager.GetMedia(new MediaItem(sourceItem)).GetStream().Stream)
            {
                var tempPath = GetFilePath();
                using (FileStream outputFile = File.Create(tempPath, (int)mediaStream.Length))
                {
                    var buffer = new byte[mediaStream.Length];
                    int offset = 0;
                    int read;
                    // Read may return fewer bytes than requested, so the loop runs until the buffer is
                    // full or the stream ends. Only the bytes actually read are written.
                    while (offset < buffer.Length && (read = mediaStream.Read(buffer, offset, buffer.Length - offset)) > 0)
                        offset += read;
                    outputFile.Write(buffer, 0, offset);
                }

                return tempPath;
            }
        }

        public bool ShouldBeTranslated
        {
            get
            {
                var field = sourceItem.Fields["Blob"];
                // A shared blob is the same in every language, so there is no per-language copy to
                // translate.
                if ((field != null) && (field.Shared == false))
                {
                    var mediaItem = new MediaItem(sourceItem);
                    if (SupportedFileFormats.Contains(mediaItem.Extension))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Virtual so it can be overridden. Each read looks up the profile again.
        /// </summary>
        public virtual string[] SupportedFileFormats
        {
            get
            {
                var profile = new ProfileService().GetProfile(sourceItem);
                if (profile == null)
                    return new string[] { };

                return profile.SupportedFileFormats;
            }
        }

        public string FileFormat
        {
            get
            {
                var mediaItem = new MediaItem(sourceItem);
                return mediaItem.Extension;
            }
        }
    }
}
