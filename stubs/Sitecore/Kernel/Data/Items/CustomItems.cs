// Stand-in for the host CMS's item base classes and typed wrappers: templates, template fields, media and devices.
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data.Fields;

namespace Sitecore.Data.Items
{
    public abstract class BaseItem
    {
        public abstract FieldCollection Fields { get; }

        public abstract string this[string fieldName] { get; set; }
    }

    public class CustomItemBase
    {
        public CustomItemBase(Item innerItem)
        {
            this.InnerItem = innerItem;
        }

        public Item InnerItem { get; private set; }

        public ID ID
        {
            get { return this.InnerItem.ID; }
        }

        public string Name
        {
            get { return this.InnerItem.Name; }
        }
    }

    public class TemplateItem : CustomItemBase
    {
        public TemplateItem(Item innerItem) : base(innerItem)
        {
        }

        /// <summary>
        /// This collects the template's own fields plus the standard template's fields and ignores
        /// base templates, whereas Sitecore's TemplateItem.Fields also includes fields inherited
        /// from base templates.
        /// </summary>
        public TemplateFieldItem[] Fields
        {
            get
            {
                var fields = this.OwnFields(this.InnerItem).ToList();
                var standard = this.InnerItem.Database.GetItem(TemplateIDs.StandardTemplate);
                if (standard != null && this.ID != TemplateIDs.StandardTemplate)
                {
                    fields.AddRange(this.OwnFields(standard).Where(f => fields.All(o => o.ID != f.ID)));
                }

                return fields.ToArray();
            }
        }

        public Item CreateItemFrom(string name, Item parent)
        {
            return parent.Add(name, this);
        }

        private IEnumerable<TemplateFieldItem> OwnFields(Item template)
        {
            return template.Axes.GetDescendants().Where(i => i.TemplateID == TemplateIDs.TemplateField).Select(i => new TemplateFieldItem(i));
        }
    }

    public class TemplateFieldItem : CustomItemBase
    {
        public TemplateFieldItem(Item innerItem) : base(innerItem)
        {
        }

        public string Type
        {
            get { return this.InnerItem["Type"]; }
        }

        public bool Shared
        {
            get { return MainUtil.GetBool(this.InnerItem["Shared"], false); }
        }
    }

    public class MediaItem : CustomItemBase
    {
        public MediaItem(Item innerItem) : base(innerItem)
        {
        }

        public string Extension
        {
            get { return this.InnerItem["Extension"]; }
        }
    }

    public class DeviceItem : CustomItemBase
    {
        public DeviceItem(Item innerItem) : base(innerItem)
        {
        }

        /// <summary>
        /// The device is chosen by name only, falling back to the first child, whereas Sitecore
        /// resolves the device from the current request.
        /// </summary>
        public static DeviceItem ResolveDevice(Database database)
        {
            var devices = database.GetItem("/sitecore/layout/Devices");
            var device = devices == null ? null : devices.Children.FirstOrDefault(d => d.Name == "Default") ?? devices.Children.FirstOrDefault();
            return device == null ? null : new DeviceItem(device);
        }
    }
}
