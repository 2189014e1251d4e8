// Stand-in for the host CMS's Sitecore.StringExtensions: FormatWith is string.Format on the string.
namespace Sitecore.StringExtensions
{
    public static class StringExtensions
    {
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
