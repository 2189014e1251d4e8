/*
 * Pipeline arguments for queuing one item. The constructor fills the item and languages, and
 * processors such as AddToDatabase fill AddedItems, which stays null until some processor sets it.
 */
using System.Collections.Generic;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Pipelines;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Pipelines.QueueItem {
    public class QueueItemContext : PipelineArgs {
        public QueueItemContext(Item sourceItem, Language sourceLanguage, IEnumerable<Language> targetLanguages) {
            SourceItem = sourceItem;
            SourceLanguage = sourceLanguage;
            TargetLanguages = targetLanguages;
        }

        public Item SourceItem { get; set; }
        public List<QueuedItem> AddedItems { get; set; }
        public Language SourceLanguage { get; set; }
        public IEnumerable<Language> TargetLanguages { get; set; }
    }
}
