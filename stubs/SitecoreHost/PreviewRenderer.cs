// Stand-in for the CMS's page renderer: `/?sc_itemid=..&sc_lang=..&sc_version=..` renders the item's fields as a plain HTML page.
using System.Web;
using Sitecore.Data;
using Sitecore.Globalization;

namespace SitecoreHost
{
    public class PreviewRenderer : IHttpHandler
    {
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var query = context.Request.QueryString;
            var language = query["sc_lang"] == null ? Sitecore.Context.Language : Language.Parse(query["sc_lang"]);
            Sitecore.Context.Language = language;
            int number;
            var version = int.TryParse(query["sc_version"], out number) ? new Version(number) : Version.Latest;
            var database = query["sc_mode"] == "preview" ? Database.GetDatabase("master") : Sitecore.Context.Database;
            ID id;
            var item = database != null && ID.TryParse(query["sc_itemid"], out id) ? database.GetItem(id, language, version) : null;
            context.Response.ContentType = "text/html";
            // An item with no layout gets a 404 here; Sitecore instead sends the request to its
            // layout-not-found page.
            if (item == null || item.Version.Number == 0 || item.Visualization.Layout == null)
            {
                context.Response.StatusCode = 404;
                context.Response.Write("<html><body><h1>404 Not Found</h1></body></html>");
                return;
            }

            var site = Sitecore.Context.Site;
            var output = context.Response.Output;
            output.Write("<html><head><title>" + HttpUtility.HtmlEncode(item.Name) + "</title>");
            output.Write("<meta name=\"sc_user\" content=\"" + HttpUtility.HtmlAttributeEncode(Sitecore.Context.User.Name) + "\">");
            output.Write("<meta name=\"sc_database\" content=\"" + database.Name + "\">");
            output.Write("<meta name=\"sc_filtering\" content=\"" + (site != null && site.DisableFiltering ? "off" : "on") + "\"></head><body>");
            foreach (var field in item.Fields)
            {
                if (!field.Name.StartsWith("__") && field.Value.Length > 0)
                {
                    var value = field.TypeKey == "rich text" ? field.Value : HttpUtility.HtmlEncode(field.Value);
                    output.Write("<div class=\"field\" title=\"" + HttpUtility.HtmlAttributeEncode(field.Name) + "\">" + value + "</div>");
                }
            }

            output.Write("</body></html>");
        }
    }
}
