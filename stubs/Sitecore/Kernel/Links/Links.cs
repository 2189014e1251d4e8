// Stand-in for the host CMS's links: references are the item IDs written in field values, found by scanning the database;
// an item's URL is its path below the context site's start path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Sitecore.Data;
using Sitecore.Data.Items;

namespace Sitecore.Links
{
    public class LinkDatabase
    {
        private static readonly Regex IdPattern = new Regex(@"\{[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}\}");

        /// <summary>
        /// The allowStandardValue argument is ignored in this stub (and in GetItemReferrers), so
        /// IDs are found only in the values the item's fields return; in Sitecore it decides
        /// whether links held in standard values are included.
        /// </summary>
        public ItemLink[] GetItemReferences(Item item, bool allowStandardValue)
        {
            return item.Fields.SelectMany(field => IdPattern.Matches(field.Value).Cast<Match>()
                    .Select(m => new ItemLink(item, field.ID, item.Database, ID.Parse(m.Value))))
                .Where(link => link.GetTargetItem() != null).ToArray();
        }

        public ItemLink[] GetItemReferrers(Item item, bool allowStandardValue)
        {
            var id = item.ID.ToString();
            var links = new List<ItemLink>();
            lock (item.Database.Sync)
            {
                foreach (var record in item.Database.Records.Values)
                {
                    var values = record.Shared.Concat(record.Versions.Values.SelectMany(v => v).SelectMany(v => v));
                    foreach (var fieldId in values.Where(v => v.Value.IndexOf(id, StringComparison.OrdinalIgnoreCase) >= 0).Select(v => v.Key).Distinct())
                    {
                        links.Add(new ItemLink(item.Database.GetItem(record.ID, item.Language), fieldId, item.Database, item.ID));
                    }
                }
            }

            return links.ToArray();
        }
    }

    public class ItemLink
    {
        private readonly Item source;
        private readonly Database targetDatabase;
        private readonly ID targetId;

        public ItemLink(Item source, ID sourceFieldId, Database targetDatabase, ID targetId)
        {
            this.source = source;
            this.SourceFieldID = sourceFieldId;
            this.targetDatabase = targetDatabase;
            this.targetId = targetId;
        }

        public ID SourceFieldID { get; private set; }

        public Item GetSourceItem()
        {
            return this.source;
        }

        public Item GetTargetItem()
        {
            return this.targetDatabase.GetItem(this.targetId, this.source.Language);
        }
    }

    public class UrlOptions
    {
    }

    public static class LinkManager
    {
        public static UrlOptions GetDefaultUrlOptions()
        {
            return new UrlOptions();
        }

        /// <summary>
        /// The options argument is ignored, so there is no language embedding, file extension or
        /// host in the result; Sitecore builds the URL from these UrlOptions settings.
        /// </summary>
        public static string GetItemUrl(Item item, UrlOptions options)
        {
            var startPath = Context.Site == null ? "/sitecore/content" : Context.Site.StartPath;
            var path = item.Paths.FullPath;
            path = path.StartsWith(startPath, StringComparison.OrdinalIgnoreCase) ? path.Substring(startPath.Length) : path;
            return "/" + string.Join("/", path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(HttpUtility.UrlPathEncode));
        }
    }
}
