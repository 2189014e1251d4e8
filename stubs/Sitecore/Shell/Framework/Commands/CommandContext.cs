// Stand-in for the host CMS's CommandContext: the items a command runs on and its message parameters.
using System.Collections.Specialized;
using Sitecore.Data.Items;

namespace Sitecore.Shell.Framework.Commands
{
    public class CommandContext
    {
        public CommandContext(params Item[] items)
        {
            this.Items = items ?? new Item[0];
            this.Parameters = new NameValueCollection();
        }

        public Item[] Items { get; private set; }

        public NameValueCollection Parameters { get; private set; }
    }
}
