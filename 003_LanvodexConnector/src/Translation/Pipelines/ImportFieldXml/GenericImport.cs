/*
 * Scans the field nodes for the first element whose field-id attribute equals args.FieldId and
 * stores its trimmed inner text as FieldValue; with no match, FieldValue is left unchanged.
 */
namespace Lanvodex.Connector.Translation.Pipelines.ImportFieldXml
{
  using System.Xml;

  public class GenericImport
  {
    public void Process(ImportFieldXmlArgs args)
    {
      foreach(XmlNode node in args.Nodes)
      {
        if (node.Attributes == null || node.NodeType != XmlNodeType.Element || args.FieldId != node.Attributes[ModuleConstants.FieldIdAttribute].Value) continue;
        args.FieldValue = node.InnerText.Trim();
        return;
      }
    }
  }
}
