// Stand-in for the host CMS's Sitecore.Data.Fields: an item's field (defined by its template), the field collection and multilist fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data.Items;

namespace Sitecore.Data.Fields
{
    public class Field
    {
        private readonly TemplateFieldItem definition;

        public Field(TemplateFieldItem definition, Item item)
        {
            this.definition = definition;
            this.Item = item;
        }

        internal Item Item { get; private set; }

        public ID ID
        {
            get { return this.definition.ID; }
        }

        public string Name
        {
            get { return this.definition.Name; }
        }

        public string Type
        {
            get { return this.definition.Type; }
        }

        public string TypeKey
        {
            get { return this.Type.ToLowerInvariant(); }
        }

        /// <summary>
        /// A field here is either shared or versioned, unlike Sitecore, which also has unversioned
        /// fields that keep one value per language across all versions.
        /// </summary>
        public bool Shared
        {
            get { return this.definition.Shared; }
        }

        public bool ShouldBeTranslated
        {
            get { return !this.Shared; }
        }

        public string Value
        {
            get { return this.Item.GetValue(this.ID); }
            set { this.Item.SetValue(this, this.Name, value); }
        }
    }

    public class FieldCollection : IEnumerable<Field>
    {
        private readonly Item item;
        private readonly TemplateFieldItem[] definitions;

        public FieldCollection(Item item)
        {
            var template = item.Template;
            this.item = item;
            this.definitions = template == null ? new TemplateFieldItem[0] : template.Fields;
        }

        public Field this[string nameOrId]
        {
            get
            {
                ID id;
                var definition = ID.TryParse(nameOrId, out id)
                    ? this.definitions.FirstOrDefault(d => d.ID == id)
                    : this.definitions.FirstOrDefault(d => string.Equals(d.Name, nameOrId, StringComparison.OrdinalIgnoreCase));
                return definition == null ? null : new Field(definition, this.item);
            }
        }

        public Field this[ID id]
        {
            get { return this[id.ToString()]; }
        }

        public IEnumerator<Field> GetEnumerator()
        {
            return this.definitions.Select(d => new Field(d, this.item)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public class MultilistField
    {
        private readonly Field field;

        public MultilistField(Field field)
        {
            this.field = field;
        }

        public Item[] GetItems()
        {
            return this.field.Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => this.field.Item.Database.GetItem(id)).Where(i => i != null).ToArray();
        }

        public static explicit operator MultilistField(Field field)
        {
            return field == null ? null : new MultilistField(field);
        }
    }
}
