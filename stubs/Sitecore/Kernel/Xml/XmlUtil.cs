// Stand-in for the host CMS's Sitecore.Xml.XmlUtil: attribute reading and loading XML text (null when it is not XML).
using System.Xml;

namespace Sitecore.Xml
{
    public static class XmlUtil
    {
        public static string GetAttribute(string name, XmlNode node)
        {
            var attribute = node == null || node.Attributes == null ? null : node.Attributes[name];
            return attribute == null ? string.Empty : attribute.Value;
        }

        public static XmlDocument LoadXml(string xml)
        {
            var document = new XmlDocument();
            try
            {
                document.LoadXml(xml);
                return document;
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
