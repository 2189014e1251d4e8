// Stand-in for the host CMS's language and item managers: languages are the items under /sitecore/system/Languages of a database.
using System.Collections.Generic;
using System.Linq;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.SecurityModel;

namespace Sitecore.Data.Managers
{
    public static class LanguageManager
    {
        public static Language DefaultLanguage
        {
            get { return Language.Parse(Settings.GetSetting("DefaultLanguage", "en")); }
        }

        public static Language GetLanguage(string name)
        {
            return string.IsNullOrEmpty(name) ? null : Language.Parse(name);
        }

        public static Language GetLanguage(string name, Database database)
        {
            return GetLanguages(database).FirstOrDefault(l => string.Equals(l.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }

        public static List<Language> GetLanguages(Database database)
        {
            var root = database.GetItem("/sitecore/system/Languages");
            return root == null ? new List<Language>() : root.Children.Select(i => Language.Parse(i.Name)).ToList();
        }
    }

    public static class ItemManager
    {
        /// <summary>
        /// The securityCheck argument is ignored here, so no read check is made; in Sitecore,
        /// SecurityCheck.Enable makes items the context user may not read come back as null.
        /// </summary>
        public static Item GetItem(string itemId, Language language, Version version, Database database, SecurityCheck securityCheck)
        {
            return database.GetItem(itemId, language, version);
        }
    }
}
