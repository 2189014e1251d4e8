// Stand-in for the host CMS's content editor gutter: a renderer gives an item's icon descriptor, rendered as an img.
using System.Web;
using Sitecore.Data.Items;
using Sitecore.Resources;

namespace Sitecore.Shell.Applications.ContentEditor.Gutters
{
    public abstract class GutterRenderer
    {
        protected abstract GutterIconDescriptor GetIconDescriptor(Item item);

        public string Render(Item item)
        {
            var descriptor = this.GetIconDescriptor(item);
            if (descriptor == null || string.IsNullOrEmpty(descriptor.Icon))
            {
                return string.Empty;
            }

            return "<img src=\"" + HttpUtility.HtmlAttributeEncode(Themes.MapTheme(descriptor.Icon)) + "\" title=\"" + HttpUtility.HtmlAttributeEncode(descriptor.Tooltip) + "\" />";
        }
    }

    public class GutterIconDescriptor
    {
        public string Icon { get; set; }

        public string Tooltip { get; set; }
    }
}
