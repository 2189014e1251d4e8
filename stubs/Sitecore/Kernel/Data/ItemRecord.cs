// The stand-in's in-memory store of one item: name, template, parent, children, shared values and versions per language.
using System;
using System.Collections.Generic;

namespace Sitecore.Data
{
    internal sealed class ItemRecord
    {
        public ID ID;
        public string Name;
        public ID TemplateID;
        public ID ParentID;
        public readonly List<ID> Children = new List<ID>();
        public readonly Dictionary<ID, string> Shared = new Dictionary<ID, string>();
        public readonly Dictionary<string, List<Dictionary<ID, string>>> Versions = new Dictionary<string, List<Dictionary<ID, string>>>(StringComparer.OrdinalIgnoreCase);

        public List<Dictionary<ID, string>> VersionsOf(string language)
        {
            List<Dictionary<ID, string>> list;
            if (!this.Versions.TryGetValue(language, out list))
            {
                this.Versions[language] = list = new List<Dictionary<ID, string>>();
            }

            return list;
        }
    }
}
