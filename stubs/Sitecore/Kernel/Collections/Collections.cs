// Stand-in for the host CMS's Sitecore.Collections: dictionaries whose indexer answers the default for a missing key.
using System.Collections.Generic;

namespace Sitecore.Collections
{
    public class SafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                return this.TryGetValue(key, out value) ? value : default(TValue);
            }
        }
    }

    public class StringDictionary : SafeDictionary<string, string>
    {
    }
}
