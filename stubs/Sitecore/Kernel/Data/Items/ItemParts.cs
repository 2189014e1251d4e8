// Stand-in for the host CMS's item helpers: paths, axes, versions, editing, statistics and appearance of an item.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Events;

namespace Sitecore.Data.Items
{
    public class ItemPath
    {
        private readonly Item item;

        internal ItemPath(Item item)
        {
            this.item = item;
        }

        public string FullPath
        {
            get
            {
                var names = new List<string>();
                lock (this.item.Database.Sync)
                {
                    for (var record = this.item.Record; record != null; record = record.ParentID == null ? null : this.item.Database.Records[record.ParentID])
                    {
                        names.Insert(0, record.Name);
                    }
                }

                return "/" + string.Join("/", names);
            }
        }

        public string Path
        {
            get { return this.FullPath; }
        }

        public bool IsMediaItem
        {
            get { return this.FullPath.StartsWith("/sitecore/media library/", StringComparison.OrdinalIgnoreCase); }
        }
    }

    public class ItemAxes
    {
        private readonly Item item;

        internal ItemAxes(Item item)
        {
            this.item = item;
        }

        public Item[] GetDescendants()
        {
            return this.item.Children.SelectMany(child => new[] { child }.Concat(child.Axes.GetDescendants())).ToArray();
        }

        public Item[] GetAncestors()
        {
            var ancestors = new List<Item>();
            for (var parent = this.item.Parent; parent != null; parent = parent.Parent)
            {
                ancestors.Insert(0, parent);
            }

            return ancestors.ToArray();
        }
    }

    public class ItemVersions
    {
        private readonly Item item;

        internal ItemVersions(Item item)
        {
            this.item = item;
        }

        public int Count
        {
            get
            {
                lock (this.item.Database.Sync)
                {
                    return this.item.Record.VersionsOf(this.item.Language.Name).Count;
                }
            }
        }

        public Item AddVersion()
        {
            Item added;
            lock (this.item.Database.Sync)
            {
                var versions = this.item.Record.VersionsOf(this.item.Language.Name);
                versions.Add(versions.Count == 0 ? new Dictionary<ID, string>() : new Dictionary<ID, string>(versions[versions.Count - 1]));
                added = new Item(this.item.Database, this.item.Record, this.item.Language, versions.Count);
            }

            Event.RaiseEvent("item:versionAdded", added);
            return added;
        }
    }

    public class ItemEditing
    {
        private readonly Item item;

        internal ItemEditing(Item item)
        {
            this.item = item;
        }

        /// <summary>
        /// This stub only starts collecting pending values, while the host's BeginEdit also checks
        /// that the context user may write the item and throws when not, so access is never checked
        /// here.
        /// </summary>
        public void BeginEdit()
        {
            this.item.Pending = new Dictionary<ID, string>();
        }

        public void EndEdit()
        {
            this.item.Save();
        }
    }

    public class EditContext : IDisposable
    {
        private readonly Item item;

        public EditContext(Item item)
        {
            this.item = item;
            item.Editing.BeginEdit();
        }

        public void Dispose()
        {
            this.item.Editing.EndEdit();
        }
    }

    public class ItemStatistics
    {
        private readonly Item item;

        internal ItemStatistics(Item item)
        {
            this.item = item;
        }

        public DateTime Updated
        {
            get { return DateUtil.ParseDateTime(this.item["__Updated"], DateTime.MinValue); }
        }
    }

    public class ItemAppearance
    {
        private readonly Item item;

        internal ItemAppearance(Item item)
        {
            this.item = item;
        }

        public string Icon
        {
            get
            {
                var template = this.item.Template;
                var icon = this.item["__Icon"];
                icon = string.IsNullOrEmpty(icon) && template != null ? template.InnerItem["__Icon"] : icon;
                return string.IsNullOrEmpty(icon) ? "Applications/16x16/document.png" : icon;
            }
        }
    }
}
