// Stand-in for the host CMS's Sitecore.Data.Items.Item: a view of one stored item in one language and version.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data.Fields;
using Sitecore.Events;
using Sitecore.Globalization;

namespace Sitecore.Data.Items
{
    public class Item : BaseItem
    {
        internal readonly ItemRecord Record;
        internal Dictionary<ID, string> Pending;

        internal Item(Database database, ItemRecord record, Language language, int version)
        {
            this.Database = database;
            this.Record = record;
            this.Language = language;
            this.VersionNumber = version;
        }

        internal int VersionNumber { get; set; }

        public Database Database { get; private set; }

        public Language Language { get; private set; }

        public ID ID
        {
            get { return this.Record.ID; }
        }

        public string Name
        {
            get { return this.Record.Name; }
        }

        public ID TemplateID
        {
            get { return this.Record.TemplateID; }
        }

        public ID ParentID
        {
            get { return this.Record.ParentID; }
        }

        public Version Version
        {
            get { return new Version(this.VersionNumber); }
        }

        public Item Parent
        {
            get { return this.Database.GetItem(this.ParentID, this.Language); }
        }

        public List<Item> Children
        {
            get
            {
                lock (this.Database.Sync)
                {
                    return this.Record.Children.ToList().Select(id => this.Database.GetItem(id, this.Language)).Where(i => i != null).ToList();
                }
            }
        }

        public bool HasChildren
        {
            get { return this.Record.Children.Count > 0; }
        }

        public TemplateItem Template
        {
            get { return this.Database.GetTemplate(this.TemplateID); }
        }

        public override FieldCollection Fields
        {
            get { return new FieldCollection(this); }
        }

        public override string this[string fieldName]
        {
            get
            {
                var field = this.Fields[fieldName];
                return field == null ? string.Empty : field.Value;
            }

            set { this.SetValue(this.Fields[fieldName], fieldName, value); }
        }

        public string this[ID fieldId]
        {
            get { return this[fieldId.ToString()]; }
            set { this[fieldId.ToString()] = value; }
        }

        public ItemPath Paths
        {
            get { return new ItemPath(this); }
        }

        public ItemAxes Axes
        {
            get { return new ItemAxes(this); }
        }

        public ItemVersions Versions
        {
            get { return new ItemVersions(this); }
        }

        public ItemEditing Editing
        {
            get { return new ItemEditing(this); }
        }

        public ItemStatistics Statistics
        {
            get { return new ItemStatistics(this); }
        }

        public ItemAppearance Appearance
        {
            get { return new ItemAppearance(this); }
        }

        public ItemVisualization Visualization
        {
            get { return new ItemVisualization(this); }
        }

        public Item Add(string name, TemplateItem template)
        {
            var record = new ItemRecord { ID = new ID(Guid.NewGuid()), Name = name, TemplateID = template.ID, ParentID = this.ID };
            record.VersionsOf(this.Language.Name).Add(new Dictionary<ID, string>());
            this.Database.AddRecord(record);
            var item = new Item(this.Database, record, this.Language, 1);
            Event.RaiseEvent("item:added", item);
            return item;
        }

        public void Delete()
        {
            lock (this.Database.Sync)
            {
                this.Database.Records[this.ParentID].Children.Remove(this.ID);
                this.Remove(this.Record);
            }

            Event.RaiseEvent("item:deleted", this, this.ParentID);
        }

        public void MoveTo(Item destination)
        {
            var oldParentId = this.ParentID;
            lock (this.Database.Sync)
            {
                this.Database.Records[oldParentId].Children.Remove(this.ID);
                destination.Record.Children.Add(this.ID);
                this.Record.ParentID = destination.ID;
            }

            Event.RaiseEvent("item:moved", this, oldParentId);
        }

        internal string GetValue(ID fieldId)
        {
            string value;
            if (this.Pending != null && this.Pending.TryGetValue(fieldId, out value))
            {
                return value;
            }

            lock (this.Database.Sync)
            {
                var versions = this.Record.VersionsOf(this.Language.Name);
                if (this.Record.Shared.TryGetValue(fieldId, out value) || (this.VersionNumber > 0 && versions[this.VersionNumber - 1].TryGetValue(fieldId, out value)))
                {
                    return value;
                }
            }

            return string.Empty;
        }

        internal void SetValue(Field field, string fieldName, string value)
        {
            if (field == null)
            {
                throw new ArgumentException("The template of " + this.Paths.FullPath + " has no field " + fieldName);
            }

            // Sitecore throws EditingNotAllowedException for a write outside editing mode, but
            // this stub throws InvalidOperationException, so a catch for the Sitecore type will
            // not see it.
            if (this.Pending == null)
            {
                throw new InvalidOperationException("The item " + this.Paths.FullPath + " is not in editing mode.");
            }

            this.Pending[field.ID] = value ?? string.Empty;
        }

        /// <summary>
        /// Only __Updated is stamped here, while Sitecore's own save also updates __Updated by and
        /// __Revision.
        /// </summary>
        internal void Save()
        {
            var updated = this.Fields["__Updated"];
            if (updated != null)
            {
                this.Pending[updated.ID] = DateUtil.ToIsoDate(DateTime.UtcNow);
            }

            lock (this.Database.Sync)
            {
                var versions = this.Record.VersionsOf(this.Language.Name);
                foreach (var pair in this.Pending)
                {
                    if (this.Fields[pair.Key.ToString()].Shared)
                    {
                        this.Record.Shared[pair.Key] = pair.Value;
                        continue;
                    }

                    if (this.VersionNumber == 0)
                    {
                        versions.Add(new Dictionary<ID, string>());
                        this.VersionNumber = 1;
                    }

                    this.Record.Shared.Remove(pair.Key);
                    versions[this.VersionNumber - 1][pair.Key] = pair.Value;
                }
            }

            this.Pending = null;
            Event.RaiseEvent("item:saved", this);
        }

        private void Remove(ItemRecord record)
        {
            foreach (var child in record.Children)
            {
                this.Remove(this.Database.Records[child]);
            }

            this.Database.Records.Remove(record.ID);
        }

        public override string ToString()
        {
            return this.Paths.FullPath;
        }
    }
}
