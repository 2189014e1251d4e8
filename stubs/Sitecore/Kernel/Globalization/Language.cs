// Stand-in for the host CMS's Sitecore.Globalization: a content language by name, and Translate that returns the text itself.
using System;
using System.Globalization;
using Sitecore.Data;

namespace Sitecore.Globalization
{
    public sealed class Language
    {
        private Language(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public static Language Current
        {
            get { return Context.Language; }
        }

        public CultureInfo CultureInfo
        {
            get
            {
                try
                {
                    return CultureInfo.GetCultureInfo(this.Name);
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.InvariantCulture;
                }
            }
        }

        public static Language Parse(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A language name is required.", "name");
            }

            return new Language(name);
        }

        public static bool TryParse(string name, out Language language)
        {
            language = string.IsNullOrEmpty(name) ? null : new Language(name);
            return language != null;
        }

        public string GetIcon(Database database)
        {
            var item = database.GetItem("/sitecore/system/Languages/" + this.Name);
            return item == null ? "Flags/16x16/flag_generic.png" : item.Appearance.Icon;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Language;
            return other != null && string.Equals(other.Name, this.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return this.Name.ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public static class Translate
    {
        /// <summary>
        /// Unlike the host, which looks the key up in the dictionary for the current language and
        /// gives back the key only when no entry exists, this stub never translates.
        /// </summary>
        public static string Text(string key)
        {
            return key;
        }

        public static string Text(string key, params object[] parameters)
        {
            return string.Format(key, parameters);
        }
    }
}
