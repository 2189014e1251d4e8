/*
 * Carries the exportItemXml pipeline's state: the shared writer, the item and profile being
 * exported, and a flag set when a field is written.
 */
using System.Xml;
using Sitecore.Data.Items;
using Sitecore.Pipelines;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Pipelines.ExportItemXml
{
    public class ExportItemXmlArgs : PipelineArgs
    {
        public XmlTextWriter Writer { get; set; }

        public Item SourceItem { get; set; }

        public bool HasFields { get; set; }

        public TranslationProfile Profile { get; set; }
    }
}
