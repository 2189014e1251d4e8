// Stand-in for the host CMS's media: a media item's bytes are its "Blob" field (base64) and its type its "Extension" field.
using System;
using System.IO;
using Sitecore.Collections;
using Sitecore.Data.Items;

namespace Sitecore.Resources.Media
{
    public static class MediaManager
    {
        public static Media GetMedia(MediaItem item)
        {
            return new Media(item);
        }
    }

    public class Media
    {
        private readonly MediaItem item;

        public Media(MediaItem item)
        {
            this.item = item;
        }

        public string Extension
        {
            get { return this.item.Extension; }
        }

        public MediaStream GetStream()
        {
            return new MediaStream(new MemoryStream(Convert.FromBase64String(this.item.InnerItem["Blob"])), this.Extension, this.item);
        }

        public void SetStream(Stream stream, string extension)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            var inner = this.item.InnerItem;
            inner.Editing.BeginEdit();
            inner["Blob"] = Convert.ToBase64String(bytes.ToArray());
            inner["Extension"] = extension;
            inner.Editing.EndEdit();
        }
    }

    public class MediaStream
    {
        /// <summary>
        /// The mediaItem argument is dropped here; Sitecore's MediaStream keeps it and returns it
        /// from its MediaItem property.
        /// </summary>
        public MediaStream(Stream stream, string extension, MediaItem mediaItem)
        {
            this.Stream = stream;
            this.Extension = extension;
        }

        public Stream Stream { get; private set; }

        public string Extension { get; private set; }
    }

    public class GetMediaStreamPipelineArgs : Sitecore.Pipelines.PipelineArgs
    {
        public GetMediaStreamPipelineArgs(MediaData mediaData, MediaOptions options)
        {
            this.MediaData = mediaData;
            this.Options = options;
        }

        public MediaData MediaData { get; private set; }

        public MediaOptions Options { get; private set; }

        public MediaStream OutputStream { get; set; }
    }

    public class MediaData
    {
        public MediaData(MediaItem mediaItem)
        {
            this.MediaItem = mediaItem;
        }

        public MediaItem MediaItem { get; private set; }
    }

    public class MediaOptions
    {
        public StringDictionary CustomOptions { get; } = new StringDictionary();
    }
}
