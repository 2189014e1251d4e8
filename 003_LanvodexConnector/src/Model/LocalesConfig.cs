/*
 * Holds a profile's locale mappings, each pairing a Sitecore language with a locale code and a
 * target path.
 */
using Sitecore;
using Sitecore.Globalization;
using Sitecore.Xml;
using System.Collections.Generic;
using System.Xml;

namespace Lanvodex.Connector.Model
{
    public class LocalesConfig
    {
        public List<Locale> Locales = new List<Locale>();

        /// <summary>
        /// Builds one Locale from three attributes of the XML node: Name and DisplayName come from
        /// the parsed Sitecore language, and the other two values are copied as given.
        /// </summary>
        protected void AddLocales(XmlNode node)
        {
            var locale = new Locale();
            var language = Language.Parse(XmlUtil.GetAttribute("sitecoreLocale", node));
            locale.Name = language.Name;
            locale.DisplayName = language.CultureInfo.DisplayName;
            locale.LanvodexLocale = XmlUtil.GetAttribute("lanvodexLocale", node);
            locale.TargetPath = XmlUtil.GetAttribute("targetPath", node);

            Locales.Add(locale);
        }
    }

    public class Locale
    {
        public string Name;
        public string DisplayName;
        public string LanvodexLocale;
        public string TargetPath;
    }
}
