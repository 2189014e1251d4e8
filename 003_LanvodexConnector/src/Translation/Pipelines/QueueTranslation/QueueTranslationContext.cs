/*
 * Pipeline arguments for queuing a batch. Items holds item ID strings that AddItemsToQueue
 * resolves against the master database. QueuedItems is the list the processors append to, so the
 * caller must supply a non-null list.
 */
using System.Collections.Generic;
using Sitecore.Globalization;
using Sitecore.Pipelines;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Pipelines.QueueTranslation {
    public class QueueTranslationContext : PipelineArgs {
        public QueueTranslationContext(List<string> items, Language sourceLanguage, IEnumerable<Language> targetLanguages, List<QueuedItem> queuedItems) {
            Items = items;
            SourceLanguage = sourceLanguage;
            TargetLanguages = targetLanguages;
            QueuedItems = queuedItems;
        }

        public List<string> Items { get; set; }
        public Language SourceLanguage { get; set; }
        public IEnumerable<Language> TargetLanguages { get; set; }
        public List<QueuedItem> QueuedItems { get; set; }
    }
}
