// The stand-in's item files: <items><item id="{..}" name="" template="{..}" parent="{..}"> with shared <field id="{..}"|name="">value</field>,
// <version language="en"> holding the version's fields, and child <item> elements (their parent is the enclosing item).
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Sitecore.Data.Items;
using Sitecore.Globalization;

namespace Sitecore.Data
{
    public static class ItemFiles
    {
        public static void Load(Database database, params string[] files)
        {
            var elements = new List<KeyValuePair<XmlElement, ItemRecord>>();
            foreach (var file in files)
            {
                var document = new XmlDocument();
                document.Load(file);
                foreach (XmlElement element in document.SelectNodes("//item"))
                {
                    var parent = element.ParentNode as XmlElement;
                    var record = new ItemRecord
                    {
                        ID = ID.Parse(element.GetAttribute("id")),
                        Name = element.GetAttribute("name"),
                        TemplateID = ID.Parse(element.GetAttribute("template")),
                        ParentID = parent != null && parent.Name == "item" ? ID.Parse(parent.GetAttribute("id")) : ParseOrNull(element.GetAttribute("parent"))
                    };
                    database.Records.Add(record.ID, record);
                    elements.Add(new KeyValuePair<XmlElement, ItemRecord>(element, record));
                }
            }

            foreach (var pair in elements.Where(p => p.Value.ParentID != null))
            {
                database.Records[pair.Value.ParentID].Children.Add(pair.Value.ID);
            }

            foreach (var pair in elements)
            {
                var item = new Item(database, pair.Value, Language.Parse("en"), 0);
                Fill(item, pair.Key, pair.Value.Shared);
                foreach (XmlElement version in pair.Key.SelectNodes("version"))
                {
                    var values = new Dictionary<ID, string>();
                    pair.Value.VersionsOf(version.GetAttribute("language")).Add(values);
                    Fill(item, version, values);
                }
            }
        }

        private static void Fill(Item item, XmlElement element, Dictionary<ID, string> values)
        {
            foreach (XmlElement field in element.SelectNodes("field"))
            {
                var id = field.HasAttribute("id") ? ID.Parse(field.GetAttribute("id")) : null;
                var definition = id == null ? item.Fields[field.GetAttribute("name")] : null;
                if (id == null && definition == null)
                {
                    throw new XmlException("The template of " + item.Paths.FullPath + " has no field " + field.GetAttribute("name"));
                }

                values[id ?? definition.ID] = field.InnerText;
            }
        }

        private static ID ParseOrNull(string id)
        {
            return string.IsNullOrEmpty(id) ? null : ID.Parse(id);
        }
    }
}
