/*
 * Carries one field's export state into exportFieldXml: the writer, the owning item, the field,
 * and its definition's Localization options value.
 */
using System.Xml;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Pipelines;

namespace Lanvodex.Connector.Translation.Pipelines.ExportFieldXml
{
    public class ExportFieldXmlArgs : PipelineArgs
    {
        public XmlTextWriter Writer { get; set; }

        public Item SourceItem { get; set; }

        public Field SourceField { get; set; }

        public string LocalizationOptions { get; set; }
    }
}
