/*
 * Writes translated link attributes back into a link field's XML. For each node whose field id
 * equals args.FieldId exactly, it collects the nodes whose field id begins with that id plus "#".
 * It then parses the current FieldValue and sets each named root attribute to the trimmed text of
 * its node. Finally it stores the serialized XML back in FieldValue.
 */
using System.Linq;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Pipelines.ImportFieldXml;
using Sitecore.Xml;

namespace Lanvodex.Connector.LinkFieldTranslator.Translation.Pipelines.ImportFieldXml
{
    public class LinkFieldImport
    {
        public void Process(ImportFieldXmlArgs args)
        {
            foreach (var node in args.Nodes)
            {
                if (args.FieldId == node.Attributes[ModuleConstants.FieldIdAttribute].Value)
                {
                    // For example, with FieldId "{A}", a node with field id "{A}#title" is
                    // selected, but a node with "{A}" alone is not.
                    var partialFieldNodes = args.Nodes.Where(x => x.Attributes[ModuleConstants.FieldIdAttribute].Value.StartsWith(args.FieldId + "#")).ToList();

                    if (partialFieldNodes.Any())
                    {
                        var xmlDoc = XmlUtil.LoadXml(args.FieldValue);

                        if (xmlDoc != null && xmlDoc.FirstChild != null && xmlDoc.FirstChild.Attributes != null)
                        {
                            foreach (var partialFieldNode in partialFieldNodes)
                            {
                                var fieldId = partialFieldNode.Attributes[ModuleConstants.FieldIdAttribute].Value;
                                // The attribute name is everything after the first '#':
                                // "{A}#title" gives "title".
                                var attribute = fieldId.Substring(fieldId.IndexOf("#", System.StringComparison.Ordinal) + 1);

                                // An attribute missing from the stored link is skipped, not added.
                                if (xmlDoc.FirstChild.Attributes[attribute] != null)
                                {
                                    xmlDoc.FirstChild.Attributes[attribute].Value = partialFieldNode.InnerText.Trim();
                                    LanvodexLogger.Log.Debug($"LinkField: Imported partial field value for field '{fieldId}'.");
                                }
                            }

                            // FieldValue is replaced only when parsing succeeded; otherwise the
                            // value is left as it was.
                            args.FieldValue = xmlDoc.OuterXml;
                        }
                    }
                }
            }
        }
    }
}
