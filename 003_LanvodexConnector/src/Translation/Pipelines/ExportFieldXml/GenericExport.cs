/*
 * Writes one phrase element per field, tagged with the item path, name, IDs, field name and update
 * time, and holding the field value as CDATA.
 */
using System.Text.RegularExpressions;
using System.Xml;

using Sitecore;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;

namespace Lanvodex.Connector.Translation.Pipelines.ExportFieldXml
{
    // ReSharper disable once UnusedType.Global
    public class GenericExport
    {
        /// <summary>
        /// Matches every character except tab, line feed, carriage return and the listed ranges,
        /// which strips control characters and surrogate code units.
        /// </summary>
        private const string InvalidXmlCharsPattern = "[^\\x09\\x0A\\x0D\\x20-\\uD7FF\\uE000-\\uFFFD]";

        public void Process(ExportFieldXmlArgs args)
        {
            
            XmlTextWriter writer = args.Writer;
            Item item = args.SourceItem;
            Field field = args.SourceField;
            string options = args.LocalizationOptions;

            writer.WriteStartElement("phrase", string.Empty);
            writer.WriteAttributeString("path", string.Empty, item.Paths.Path);
            writer.WriteAttributeString("key", string.Empty, item.Name);
            writer.WriteAttributeString("itemid", string.Empty, item.ID.ToString());
            writer.WriteAttributeString(ModuleConstants.FieldIdAttribute, string.Empty, field.ID.ToString());
            writer.WriteAttributeString("fieldname", string.Empty, field.Name);
            writer.WriteAttributeString("updated", string.Empty, DateUtil.ToIsoDate(item.Statistics.Updated));

            // Options equal to this ID put the value in a txt element; any other value, empty
            // included, puts it in html. This matches the paths declared in the file header.
            if (options == ModuleConstants.LocalizationOptions.TranslateAsText)
                writer.WriteStartElement(ModuleConstants.TextTag, string.Empty);
            else
                writer.WriteStartElement(ModuleConstants.HtmlTag, string.Empty);

            // Strips disallowed characters first, because XML parsers reject them even inside
            // CDATA.
            string sanitizedValue = new Regex(InvalidXmlCharsPattern).Replace(field.Value, string.Empty);
            // A value holding "]]>" is split there into adjacent CDATA sections, which readers join again.
            foreach (string section in sanitizedValue.Replace("]]>", "]]\0>").Split('\0'))
                writer.WriteCData(section);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
