/*
 * Writes translated media from a stream into the target item's media blob, keeping the target's
 * existing extension. Failures are logged with the item path instead of thrown. The source item is
 * not used.
 */
using System;
using System.IO;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.Resources.Media;
using Lanvodex.Connector.Diagnostics;

namespace Lanvodex.Connector.Transfer
{
    public class MediaImporter : ITranslationDataImporter
    {
        private readonly Stream content;

        public MediaImporter(Stream content)
        {
            this.content = content;
        }

        public void UpdateItem(Item sourceItem, Item targetItem)
        {
            try
            {
                var media = MediaManager.GetMedia(new MediaItem(targetItem));
                media.SetStream(content, media.Extension);
            }
            catch (Exception ex)
            {
                LanvodexLogger.Log.Error(string.Format("Failed to set media stream for the item: {0}", targetItem.Paths.FullPath), ex);
            }
        }
    }
}
