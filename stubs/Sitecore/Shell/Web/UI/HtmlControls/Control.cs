// Stand-in for the host CMS's Sheer HTML control base: a web control with a value, rendered as a div of its children.
using System;
using System.Web.UI;

namespace Sitecore.Web.UI.HtmlControls
{
    public class Control : System.Web.UI.Control
    {
        public virtual string Value { get; set; }

        public static string GetUniqueID(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        protected override void Render(HtmlTextWriter output)
        {
            this.BeginTag(output, "div");
            this.RenderChildren(output);
            output.RenderEndTag();
        }

        protected void BeginTag(HtmlTextWriter output, string tag, params string[] attributes)
        {
            if (this.ID != null)
            {
                output.AddAttribute("id", this.ID);
            }

            for (var i = 0; i < attributes.Length; i += 2)
            {
                if (attributes[i + 1] != null)
                {
                    output.AddAttribute(attributes[i], attributes[i + 1]);
                }
            }

            output.RenderBeginTag(tag);
        }
    }

    public class Border : Control
    {
    }

    public class Groupbox : Control
    {
    }

    public class Tabstrip : Control
    {
        public int Active { get; set; }

        protected override void Render(HtmlTextWriter output)
        {
            this.BeginTag(output, "div");
            output.Write("<input type=\"hidden\" name=\"" + this.ID + "\" value=\"" + this.Active + "\" />");
            this.RenderChildren(output);
            output.RenderEndTag();
        }
    }

    public class Literal : Control
    {
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter output)
        {
            output.Write(this.Text);
        }
    }
}
