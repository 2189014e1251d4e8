/*
 * Writes three XML comments at the top of the export that declare which phrase paths to translate,
 * their string formats and the placeholder format.
 */
using System.Xml;

namespace Lanvodex.Connector.Translation.Pipelines.ExportItemXml
{
    public class AddFileHeader
    {
        public void Process(ExportItemXmlArgs args)
        {
            XmlTextWriter writer = args.Writer;
            writer.WriteComment("lanvodex.translate_paths = sitecore/phrase/html, sitecore/phrase/txt");
            writer.WriteComment("lanvodex.string_format_paths = html : sitecore/phrase/html, txt : sitecore/phrase/txt");
            writer.WriteComment("lanvodex.placeholder_format = RESX");
        }
    }
}
