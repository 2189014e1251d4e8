// Stand-in for the host CMS's Sitecore.Configuration.Settings: named settings (filled by ConfigReader), with defaults.
using System;
using System.Collections.Generic;
using Sitecore.IO;

namespace Sitecore.Configuration
{
    public static class Settings
    {
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static string DataFolder
        {
            get { return FileUtil.MapPath(GetSetting("DataFolder", "/App_Data")); }
        }

        public static string GetSetting(string name)
        {
            return GetSetting(name, string.Empty);
        }

        /// <summary>
        /// Values come only from calls to Set, while Sitecore reads its settings from the settings
        /// section of its configuration.
        /// </summary>
        public static string GetSetting(string name, string defaultValue)
        {
            lock (Values)
            {
                string value;
                return Values.TryGetValue(name, out value) ? value : defaultValue;
            }
        }

        public static bool GetBoolSetting(string name, bool defaultValue)
        {
            return MainUtil.GetBool(GetSetting(name, null), defaultValue);
        }

        public static int GetIntSetting(string name, int defaultValue)
        {
            return MainUtil.GetInt(GetSetting(name, null), defaultValue);
        }

        public static void Set(string name, string value)
        {
            lock (Values)
            {
                Values[name] = value;
            }
        }
    }
}
