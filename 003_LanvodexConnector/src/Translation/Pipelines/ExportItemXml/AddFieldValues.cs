/*
 * Writes a sitecore element with one entry per translatable field of the source item, and hands
 * each field's markup to the exportFieldXml pipeline. Fields that FieldExporter rejects are logged
 * and skipped. HasFields is set once any field is written, so the caller can discard an empty
 * export.
 */
using System.Xml;

using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Pipelines;

using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Transfer;
using Lanvodex.Connector.Translation.Pipelines.ExportFieldXml;

namespace Lanvodex.Connector.Translation.Pipelines.ExportItemXml
{
    public class AddFieldValues
    {
        private const string ExportFieldXmlPipelineName = "exportFieldXml";

        public void Process(ExportItemXmlArgs args)
        {
            XmlTextWriter writer = args.Writer;

            writer.WriteStartElement("sitecore");

            FieldExporter exporter = new FieldExporter();
            // Walks the template's field definitions and fetches the matching field on the item by
            // ID.
            foreach (TemplateFieldItem templateField in args.SourceItem.Template.Fields)
            {
                Field field = args.SourceItem.Fields[templateField.ID];

                if (exporter.Translatable(field, args.Profile) == false)
                {
                    LanvodexLogger.Log.Debug(string.Format("Field: \"{0}\" ({1}) from item \"{2}\" was excluded from translation.",
                                                            field.Name, field.ID, args.SourceItem.Paths.FullPath));
                    continue;
                }

                ProcessField(args.SourceItem, field, writer);
                args.HasFields = true;
            }

            // Closed even when no field was exported, so the document stays well-formed.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Virtual so a subclass can change how a single field is written. The field definition
        /// item always comes from master, whatever database the source item is in.
        /// </summary>
        public virtual void ProcessField(Item item, Field field, XmlTextWriter writer)
        {
            Item fieldItem = global::Sitecore.Data.Database.GetDatabase("master").GetItem(field.ID);
            if (fieldItem == null)
            {
                LanvodexLogger.Log.Warn(string.Format("XmlExporter: Cannot get field definition fieldID=\"{0}\", itemPath=\"{1}\", itemID=\"{2}\"",
                                                       field.ID, item.Paths.FullPath, item.ID));
                return;
            }

            // Passed on unchanged; GenericExport uses it to choose between a txt and an html
            // element.
            string options = fieldItem[ModuleConstants.LocalizationOptions.FieldName];

            ExportFieldXmlArgs args = new ExportFieldXmlArgs()
            {
                SourceItem = item,
                SourceField = field,
                Writer = writer,
                LocalizationOptions = options
            };

            CorePipeline.Run(ExportFieldXmlPipelineName, args);
        }
    }
}
