// Stand-in for the host CMS's shell command base and its state (only the members the connector calls).
using System.Linq;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Globalization;

namespace Sitecore.Shell.Framework.Commands
{
    public abstract class Command
    {
        public abstract void Execute(CommandContext context);

        public virtual CommandState QueryState(CommandContext context)
        {
            return CommandState.Enabled;
        }

        protected string SerializeItems(Item[] items)
        {
            return string.Join("|", items.Select(i => i.Database.Name + "," + i.ID + "," + i.Language.Name + "," + i.Version.Number));
        }

        protected Item[] DeserializeItems(string items)
        {
            return items.Split('|').Select(i => i.Split(','))
                .Select(p => Factory.GetDatabase(p[0]).GetItem(ID.Parse(p[1]), Language.Parse(p[2]), new Version(int.Parse(p[3]))))
                .ToArray();
        }
    }

    /// <summary>
    /// Only two states exist in this stub; the real enum also has Default, Disabled and Down.
    /// </summary>
    public enum CommandState
    {
        Enabled,
        Hidden
    }
}
