// Stand-in for the CMS's Content Editor: the item's page and its saving (fields posted as field:<name>).
using System.IO;
using System.Web;
using Sitecore.Data.Items;

namespace SitecoreHost
{
    public partial class ContentEditorPage
    {
        private static void Save(Item item)
        {
            var form = HttpContext.Current.Request.Form;
            using (new EditContext(item))
            {
                foreach (string key in form.AllKeys)
                {
                    if (key != null && key.StartsWith("field:"))
                    {
                        item[key.Substring(6)] = form[key];
                    }
                }
            }
        }

        private void Render(Item item, TextWriter writer)
        {
            writer.Write("<h1>" + HttpUtility.HtmlEncode(item.Paths.FullPath) + "</h1>");
        }
    }
}
