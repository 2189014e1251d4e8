/*
 * String helpers for replacing text with a chosen comparison, hashing to uppercase hex MD5,
 * building Content Editor and dashboard job URLs, and formatting labels.
 */
using Sitecore.Data;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Lanvodex.Connector.Extensions
{
    public static class StringExtensions
    {
        public static string ReplaceString(this string str, string oldValue, string newValue, StringComparison comparison)
        {
            StringBuilder sb = new StringBuilder();

            int previousIndex = 0;
            // Copies the text between matches and appends newValue for each one. Searching resumes
            // after the replaced match, so inserted text is never rescanned; "aXbx" with "x" to
            // "-" under OrdinalIgnoreCase gives "a-b-", and the final Substring(4) appends "".
            int index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                index += oldValue.Length;

                previousIndex = index;
                index = str.IndexOf(oldValue, index, comparison);
            }
            sb.Append(str.Substring(previousIndex));

            return sb.ToString();
        }

        public static string CalculateMd5Hash(this string input)
        {
            MD5 md5 = MD5.Create();
            // ASCII encoding turns any non-ASCII character into '?' before hashing.
            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Each of the 16 hash bytes becomes two uppercase hex digits, so the result is 32
                // characters.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        public static string ContentEditorUrl(this string id, string language)
        {
            // The id fills both the id and fo query parameters.
            return
                $"/sitecore/shell/Applications/Content Editor.aspx?id={id}&la={language}&fo={id}";
        }

        public static string ContentEditorUrl(this string id, string language, int version)
        {
            return
                $"/sitecore/shell/Applications/Content Editor.aspx?id={id}&la={language}&fo={id}&vs={version}";
        }

        public static string JobUrl(this string jobUid, string projectUid, string accountUid)
        {
            return
                $"https://dashboard.lanvodex.com/app/accounts/{accountUid}/account-jobs/{projectUid}:{jobUid}?sortBy=CREATED&filter=ACTIVE";
        }

        public static string ContentEditorUrl(this string id)
        {
            // The language comes from the current context site's content language, so a site
            // context must exist.
            return ContentEditorUrl(id, Sitecore.Context.Site.ContentLanguage.Name);
        }

        public static string CapitalizeFirstLetter(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            if (s.Length == 1)
                return s.ToUpper();

            // The first character is uppercased and the rest lowercased, so "hELLO" becomes
            // "Hello".
            return s.Remove(1).ToUpper() + s.Substring(1).ToLower();
        }

        public static string ReplaceUnderscoreWithSpace(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            return s.Replace("_", " ");
        }

    }
}
