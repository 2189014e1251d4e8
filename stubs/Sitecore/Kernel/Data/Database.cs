// Stand-in for the host CMS's Sitecore.Data.Database: a named database holding its items in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Workflows;
using Sitecore.Workflows.Simple;

namespace Sitecore.Data
{
    public class Database
    {
        private static readonly Dictionary<string, Database> Databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase)
        {
            { "master", new Database("master") },
            { "core", new Database("core") }
        };

        internal readonly object Sync = new object();
        internal readonly Dictionary<ID, ItemRecord> Records = new Dictionary<ID, ItemRecord>();

        private Database(string name)
        {
            this.Name = name;
            this.Items = new ItemRecords(this);
            this.WorkflowProvider = new WorkflowProvider(this);
        }

        public string Name { get; private set; }

        public ItemRecords Items { get; private set; }

        public IWorkflowProvider WorkflowProvider { get; private set; }

        /// <summary>
        /// Only master and core exist here, and an unknown name gives null, while Sitecore's own
        /// lookup throws for a database that is not configured.
        /// </summary>
        public static Database GetDatabase(string name)
        {
            Database database;
            return Databases.TryGetValue(name ?? string.Empty, out database) ? database : null;
        }

        public Item GetItem(ID id)
        {
            return this.GetItem(id, null, Version.Latest);
        }

        public Item GetItem(ID id, Language language)
        {
            return this.GetItem(id, language, Version.Latest);
        }

        public Item GetItem(ID id, Language language, Version version)
        {
            language = language ?? Context.Language;
            lock (this.Sync)
            {
                ItemRecord record;
                if (id == null || !this.Records.TryGetValue(id, out record))
                {
                    return null;
                }

                var count = record.VersionsOf(language.Name).Count;
                var number = version == null || version.Number == 0 ? count : version.Number;
                return number > count ? null : new Item(this, record, language, number);
            }
        }

        public Item GetItem(string pathOrId)
        {
            return this.GetItem(pathOrId, null, Version.Latest);
        }

        public Item GetItem(string pathOrId, Language language)
        {
            return this.GetItem(pathOrId, language, Version.Latest);
        }

        public Item GetItem(string pathOrId, Language language, Version version)
        {
            ID id;
            return this.GetItem(ID.TryParse(pathOrId, out id) ? id : this.FindPath(pathOrId), language, version);
        }

        public TemplateItem GetTemplate(string pathOrId)
        {
            ID id;
            var item = ID.TryParse(pathOrId, out id) || (pathOrId ?? string.Empty).StartsWith("/") ? this.GetItem(pathOrId) : this.GetItem("/sitecore/templates/" + pathOrId);
            return item == null ? null : new TemplateItem(item);
        }

        public TemplateItem GetTemplate(ID id)
        {
            var item = this.GetItem(id);
            return item == null ? null : new TemplateItem(item);
        }

        private ID FindPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("/"))
            {
                return null;
            }

            lock (this.Sync)
            {
                ItemRecord current = null;
                foreach (var name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var candidates = current == null ? this.Records.Values.Where(r => r.ParentID == null) : current.Children.Select(c => this.Records[c]);
                    current = candidates.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (current == null)
                    {
                        return null;
                    }
                }

                return current == null ? null : current.ID;
            }
        }

        internal void AddRecord(ItemRecord record)
        {
            lock (this.Sync)
            {
                this.Records.Add(record.ID, record);
                ItemRecord parent;
                if (record.ParentID != null && this.Records.TryGetValue(record.ParentID, out parent))
                {
                    parent.Children.Add(record.ID);
                }
            }
        }
    }

    public class ItemRecords
    {
        private readonly Database database;

        internal ItemRecords(Database database)
        {
            this.database = database;
        }

        public Item this[string pathOrId]
        {
            get { return this.database.GetItem(pathOrId); }
        }

        public Item this[string pathOrId, Language language]
        {
            get { return this.database.GetItem(pathOrId, language); }
        }
    }
}
