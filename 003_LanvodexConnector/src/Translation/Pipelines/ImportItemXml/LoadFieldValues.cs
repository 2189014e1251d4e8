/*
 * Builds the item's field dictionary by running the importFieldXml pipeline once per element node.
 * Each run gets the whole node list, so a processor such as GenericImport can find the node whose
 * field id matches. Nodes must already be set by an earlier step; when Nodes is null the method
 * returns and Fields stays as it was.
 */
using System.Collections.Generic;
using System.Xml;
using Sitecore.Pipelines;
using Lanvodex.Connector.Translation.Pipelines.ImportFieldXml;

namespace Lanvodex.Connector.Translation.Pipelines.ImportItemXml
{
  public class LoadFieldValues
  {
    private const string ImportFieldXmlPipelineName = "importFieldXml";

    public void Process(ImportItemXmlArgs args)
    {
      if (args.Nodes == null)
      {
        return;
      }

      var result = new Dictionary<string, string>();

      foreach (var node in args.Nodes)
      {
        if (node.Attributes == null || node.NodeType != XmlNodeType.Element) continue;

        var importFieldXmlArgs = GetFieldValue(node.Attributes[ModuleConstants.FieldIdAttribute].Value, args.Nodes, args.Language);

        // Keyed by the field id the pipeline returns. A field id repeated in the XML makes
        // Dictionary.Add throw, and FieldValue stays null if no processor sets it.
        result.Add(importFieldXmlArgs.FieldId, importFieldXmlArgs.FieldValue);
      }

      args.Fields = result;
    }

    /// <summary>
    /// Virtual, so a subclass can supply field values without running the pipeline.
    /// </summary>
    public virtual ImportFieldXmlArgs GetFieldValue(string fieldId, IEnumerable<XmlNode> nodes, string language)
    {
      var importFieldXmlArgs = new ImportFieldXmlArgs
      {
        FieldId = fieldId,
        Nodes = nodes,
        Language = language
      };

      CorePipeline.Run(ImportFieldXmlPipelineName, importFieldXmlArgs, false);

      return importFieldXmlArgs;
    }
  }
}
