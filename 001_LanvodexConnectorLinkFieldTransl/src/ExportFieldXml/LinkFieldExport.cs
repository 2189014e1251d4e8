/*
 * Splits a stored link value into separately translatable phrase entries for its "text" and
 * "title" attributes. Process parses any value beginning with "<link" and calls ExportField once
 * per attribute present, in that order. ExportField writes a phrase element that carries item
 * details, the field id and name suffixed with "#attribute", and the attribute value wrapped in a
 * text element. The import pipeline relies on that "#" suffix to find which attribute to write
 * back.
 */
using System.Xml;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using static Sitecore.DateUtil;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Pipelines.ExportFieldXml;
using Sitecore.Xml;

namespace Lanvodex.Connector.LinkFieldTranslator.Translation.Pipelines.ExportFieldXml
{
    public class LinkFieldExport
    {
        private const string LinkFieldTag = "<link";
        private const string LinkFieldTextAttr = "text";
        private const string LinkFieldTitleAttr = "title";

        public void Process(ExportFieldXmlArgs args)
        {
            var writer = args.Writer;
            var item = args.SourceItem;
            var field = args.SourceField;

            // Values that do not begin with "<link" write nothing here.
            if (field.Value.StartsWith(LinkFieldTag))
            {
                var xml = XmlUtil.LoadXml(field.Value);

                // If the value cannot be parsed, or its root has no attribute collection, no
                // phrase is written.
                if (xml == null || xml.FirstChild == null || xml.FirstChild.Attributes == null)
                {
                    return;
                }

                // A link with both attributes produces two phrase elements, text first and then
                // title.
                if (xml.FirstChild.Attributes[LinkFieldTextAttr] != null)
                {
                    ExportField(writer, item, field, xml, LinkFieldTextAttr);
                }

                if (xml.FirstChild.Attributes[LinkFieldTitleAttr] != null)
                {
                    ExportField(writer, item, field, xml, LinkFieldTitleAttr);
                }
            }
        }

        private static void ExportField(XmlTextWriter writer, Item item, Field field, XmlDocument xml, string attribute)
        {
            writer.WriteStartElement("phrase", string.Empty);

            writer.WriteAttributeString("path", string.Empty, item.Paths.Path);
            writer.WriteAttributeString("key", string.Empty, item.Name);
            writer.WriteAttributeString("itemid", string.Empty, item.ID.ToString());
            // For a title attribute this writes "<field id>#title", which lets the import side
            // match the entry to its parent field and the attribute.
            writer.WriteAttributeString(ModuleConstants.FieldIdAttribute, string.Empty, $"{field.ID}#{attribute}");
            writer.WriteAttributeString("fieldname", string.Empty, $"{field.Name}#{attribute}");
            // The last-updated time of the item, in ISO form.
            writer.WriteAttributeString("updated", string.Empty, ToIsoDate(item.Statistics.Updated));

            writer.WriteStartElement(ModuleConstants.TextTag, string.Empty);
            // CDATA keeps characters such as '<' or '&' in the attribute value literal for the
            // translator.
            writer.WriteCData(xml.FirstChild.Attributes[attribute].Value);
            writer.WriteEndElement();

            // Closes the phrase element; each start element must be matched here, or the XML that
            // follows would nest wrongly.
            writer.WriteEndElement();

            LanvodexLogger.Log.Debug($"LinkField: Property '{attribute}' of field '{field.Name}' ({item.Paths.Path}) was exported as new xml node.");
        }
    }
}
