/*
 * Carries one field lookup through the importFieldXml pipeline: the candidate nodes, the field id
 * to find, the language, and the value found.
 */
using System.Collections.Generic;
using System.Xml;
using Sitecore.Pipelines;

namespace Lanvodex.Connector.Translation.Pipelines.ImportFieldXml
{
  public class ImportFieldXmlArgs : PipelineArgs
  {
    public IEnumerable<XmlNode> Nodes { get; set; }

    public string FieldId { get; set; }
    public string FieldValue { get; set; }
    public string Language { get; set; }
  }
}
