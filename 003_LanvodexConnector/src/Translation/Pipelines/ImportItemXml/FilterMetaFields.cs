/*
 * Drops every field whose key contains '#' from the item's field dictionary, and enumerates a
 * ToList copy so entries can be removed during the loop.
 */
using System.Linq;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Pipelines.ImportItemXml
{
  public class FilterMetaFields
  {
    public void Process(ImportItemXmlArgs args)
    {
      foreach(var field in args.Fields.ToList())
      {
        if (field.Key.Contains("#"))
        {
          args.Fields.Remove(field.Key);
        }
      }
    }
  }
}
