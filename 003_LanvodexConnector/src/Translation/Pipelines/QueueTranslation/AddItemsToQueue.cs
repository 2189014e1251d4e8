/*
 * Queues a batch of items by loading each item ID from the master database and running the
 * "QueueItem" pipeline for it. Every pipeline's added rows are collected into the shared
 * QueuedItems list on the translation context. After the loop the list is cut down to one entry
 * per FileUri.
 */
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data;
using Sitecore.Diagnostics;
using Sitecore.Pipelines;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Pipelines.QueueItem;

namespace Lanvodex.Connector.Translation.Pipelines.QueueTranslation {
    public class AddItemsToQueue : IQueueTranslationProcessor {
        /// <summary>
        /// Name of the pipeline that QueueItem below runs once per item.
        /// </summary>
        const string QueueItemProcessor = "QueueItem";
        public void Process(QueueTranslationContext args) {
            Assert.ArgumentNotNull(args, "RootItem");
            Assert.ArgumentNotNull(args, "SourceLanguage");
            Assert.ArgumentNotNull(args, "TargetLanguages");
            var database = Database.GetDatabase("master");

            foreach (var child in args.Items) {
                var item = database.GetItem(child);
                QueueItem(item, args.SourceLanguage, args.TargetLanguages.ToList(), args);
            }

            // Keeps the first row seen for each FileUri; for example, two rows sharing one file
            // URI leave just the earlier one. QueuedItems must be non-null here and in QueueItem.
            args.QueuedItems = args.QueuedItems.GroupBy(x => x.FileUri).Select(group => group.First()).ToList();
        }

        void QueueItem(Sitecore.Data.Items.Item item, Sitecore.Globalization.Language sourceLanguage, List<Sitecore.Globalization.Language> targetLanguages, QueueTranslationContext args) {
            var queueContext = new QueueItemContext(item, sourceLanguage, targetLanguages);
            CorePipeline.Run(QueueItemProcessor, queueContext);
            args.QueuedItems.AddRange(queueContext.AddedItems);
        }
    }
}
