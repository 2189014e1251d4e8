/*
 * Carries one imported item through the importItemXml steps: raw XML Content in, the phrase Nodes
 * parsed from it, then Fields mapping field id to value.
 */
using System.Collections.Generic;
using System.Xml;
using Sitecore.Pipelines;

namespace Lanvodex.Connector.Translation.Pipelines.ImportItemXml
{
  public class ImportItemXmlArgs : PipelineArgs
  {
    public string Content { get; set; }
    public List<XmlNode> Nodes { get; set; }
    public Dictionary<string, string> Fields { get; set; }
    public string Language { get; set; }
  }
}
