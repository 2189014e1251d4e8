/*
 * Parses args.Content as XML and stores the /sitecore/phrase element nodes as args.Nodes, the
 * input LoadFieldValues reads; a null selection gives an empty list instead of null.
 */
using Sitecore.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Lanvodex.Connector.Translation.Pipelines.ImportItemXml
{
  public class LoadFieldsList
  {
    public void Process(ImportItemXmlArgs args)
    {
      var document = XmlUtil.LoadXml(args.Content);

      var phraseNodes = document.SelectNodes("/sitecore/phrase");
      if (phraseNodes == null)
      {
        args.Nodes = new List<XmlNode>();
        return;
      }

      args.Nodes = phraseNodes.Cast<XmlNode>().Where(e => e.Attributes != null && e.NodeType == XmlNodeType.Element).ToList();
    }
  }
}
