// Stand-in for the host CMS's MainUtil and DateUtil (only the members the connector calls).
using System;
using System.Globalization;

namespace Sitecore
{
    public static class MainUtil
    {
        public static bool GetBool(string value, bool defaultValue)
        {
            switch ((value ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "1": case "true": case "yes": case "on": return true;
                case "0": case "false": case "no": case "off": return false;
                default: return defaultValue;
            }
        }

        public static int GetInt(string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }
    }

    public static class DateUtil
    {
        private const string IsoFormat = "yyyyMMdd'T'HHmmss";

        public static string ToIsoDate(DateTime date)
        {
            return date.ToString(IsoFormat, CultureInfo.InvariantCulture) + (date.Kind == DateTimeKind.Utc ? "Z" : string.Empty);
        }

        public static DateTime ParseDateTime(string value, DateTime defaultValue)
        {
            DateTime result;
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            if (DateTime.TryParseExact(value.TrimEnd('Z'), IsoFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return value.EndsWith("Z") ? DateTime.SpecifyKind(result, DateTimeKind.Utc) : result;
            }

            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result) ? result : defaultValue;
        }
    }
}
