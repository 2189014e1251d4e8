/*
 * Replaces every occurrence using the given comparison. After each match it recurses only on the
 * text after the inserted string, so replacement text is never searched again. For example, aXbx
 * with x replaced by yy, ignoring case, gives ayybyy.
 */
using System;

namespace Lanvodex.Connector.Remote.Extensions
{
    public static class StringExtensions
    {
        public static string Replace(this string source, string oldString, string newString, StringComparison comp)
        {
            var pos = source.IndexOf(oldString, comp);
            if (pos < 0)
            {
                return source;
            }

            source = source.Remove(pos, oldString.Length);
            source = source.Insert(pos, newString);
            return source.Substring(0, pos + newString.Length) + source.Substring(pos + newString.Length).Replace(oldString, newString, comp);
        }
    }
}
