// Stand-in for the host CMS's ribbon chunk: renders the panels that the chunk item's children name in their "Type" field.
using System;
using System.Web.UI;
using Sitecore.Data.Items;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Shell.Web.UI.WebControls;

namespace Sitecore.Shell.Applications.ContentEditor.Ribbons.Chunks
{
    public static class Chunk
    {
        public static void Render(HtmlTextWriter output, Item chunk, CommandContext context)
        {
            foreach (Item panel in chunk.Children)
            {
                var type = Type.GetType(panel["Type"]);
                (type == null ? null : Activator.CreateInstance(type) as RibbonPanel)?.Render(output, null, panel, context);
            }
        }
    }
}
