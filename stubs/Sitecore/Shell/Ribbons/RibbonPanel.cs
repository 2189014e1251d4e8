// Stand-in for the host CMS's ribbon panel: renders its HTML for the ribbon, a panel item and the command context.
using System.Web.UI;
using Sitecore.Data.Items;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.WebControls.Ribbons;

namespace Sitecore.Shell.Web.UI.WebControls
{
    public abstract class RibbonPanel
    {
        public bool Enabled { get; set; } = true;

        public abstract void Render(HtmlTextWriter output, Ribbon ribbon, Item button, CommandContext context);
    }
}
