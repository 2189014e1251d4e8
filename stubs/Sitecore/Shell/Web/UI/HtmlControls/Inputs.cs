// Stand-in for the host CMS's Sheer input controls, named by their ID in the posted form.
using System.Linq;
using System.Web.UI;

namespace Sitecore.Web.UI.HtmlControls
{
    public class Edit : Control
    {
        protected override void Render(HtmlTextWriter output)
        {
            this.BeginTag(output, "input", "name", this.ID, "value", this.Value);
            output.RenderEndTag();
        }
    }

    public class DateTimePicker : Edit
    {
    }

    public class Memo : Control
    {
        protected override void Render(HtmlTextWriter output)
        {
            this.BeginTag(output, "textarea", "name", this.ID);
            output.WriteEncodedText(this.Value ?? string.Empty);
            output.RenderEndTag();
        }
    }

    public class Checkbox : Control
    {
        public bool Checked { get; set; }

        protected override void Render(HtmlTextWriter output)
        {
            this.BeginTag(output, "input", "type", "checkbox", "name", this.ID, "value", "1", "checked", this.Checked ? "checked" : null);
            output.RenderEndTag();
        }
    }

    public class Radiobutton : Control
    {
        public bool Checked { get; set; }

        public string Name { get; set; }

        protected override void Render(HtmlTextWriter output)
        {
            this.BeginTag(output, "input", "type", "radio", "name", this.Name, "value", this.Value, "checked", this.Checked ? "checked" : null);
            output.RenderEndTag();
        }
    }

    public class Button : Control
    {
        public bool Disabled { get; set; }

        public string Header { get; set; }

        protected override void Render(HtmlTextWriter output)
        {
            this.BeginTag(output, "button", "disabled", this.Disabled ? "disabled" : null);
            output.WriteEncodedText(this.Header ?? string.Empty);
            output.RenderEndTag();
        }
    }

    public class Combobox : Control
    {
        public ListItem SelectedItem
        {
            get
            {
                var items = this.Controls.OfType<ListItem>().ToList();
                return items.FirstOrDefault(i => i.Value == this.Value) ?? items.FirstOrDefault();
            }
        }

        protected override void Render(HtmlTextWriter output)
        {
            this.BeginTag(output, "select", "name", this.ID);
            this.RenderChildren(output);
            output.RenderEndTag();
        }
    }

    public class ListItem : Control
    {
        public string Header { get; set; }

        protected override void Render(HtmlTextWriter output)
        {
            var selected = this.Parent is Combobox combobox && combobox.SelectedItem == this;
            this.BeginTag(output, "option", "value", this.Value, "selected", selected ? "selected" : null);
            output.WriteEncodedText(this.Header ?? string.Empty);
            output.RenderEndTag();
        }
    }
}
