// Stand-in for the CMS's Sheer host (/sitecore/shell/default.aspx?xmlcontrol=NAME): builds the CodeBeside form of the control's
// layout file, binds its controls by ID, walks the WizardForm pages, keeps the form between requests (hidden __FORMID).
// GET renders every page in one HTML form (the inactive ones hidden), as the CMS does; POST event=next|back|<method> with
// the whole form: like a browser, a checkbox that is not posted is unchecked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using Sitecore.Web.UI.HtmlControls;
using Sitecore.Web.UI.Pages;
using Sitecore.Web.UI.Sheer;
using Control = System.Web.UI.Control;

namespace SitecoreHost
{
    /// <summary>
    /// ProcessRequest looks up the form by __FORMID in a static dictionary under a lock on that
    /// dictionary, creating and storing one from the xmlcontrol query value when no form matches,
    /// then handles the posted event and renders while holding a lock on that form. Create takes
    /// the first XML file with a top-level element of that name, creates the CodeBeside type as a
    /// WizardForm, builds each child element into a page, records its ID, and makes the first page
    /// active. Build maps each element name to a Sitecore.Web.UI.HtmlControls type, using Border
    /// for unknown names, and sets attributes that match writable properties. It assigns each
    /// control with an ID to a field of the same name on the form or its base types. An exception
    /// from an event becomes an alert and a log entry, and the page still renders. Render writes
    /// queued SheerResponse commands above the form and takes the Back and Next buttons from
    /// WizardForm's fields.
    /// </summary>
    public class SheerHost : IHttpHandler
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly Dictionary<string, SheerForm> Forms = new Dictionary<string, SheerForm>();

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var request = context.Request;
            var id = request.Form["__FORMID"] ?? request.QueryString["__FORMID"];
            SheerForm form;
            lock (Forms)
            {
                if (id == null || !Forms.TryGetValue(id, out form))
                {
                    form = Create(request.QueryString["xmlcontrol"]);
                    if (form != null)
                    {
                        Forms[form.Id] = form;
                    }
                }
            }

            context.Response.ContentType = "text/html";
            if (form == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            lock (form)
            {
                var name = request.Form["event"];
                if (name != null)
                {
                    try
                    {
                        Post(form, request.Form, name);
                    }
                    catch (Exception ex)
                    {
                        var inner = ex is TargetInvocationException ? ex.InnerException : ex;
                        SheerResponse.Alert(inner.Message);
                        Sitecore.Diagnostics.Log.Error("Sheer event failed: " + name, inner, this);
                    }
                }

                Render(form, context.Response.Output, request.RawUrl);
            }
        }

        /// <summary>
        /// Finds the layout file that holds the control (an XML file under "sitecore modules"), makes its CodeBeside form and
        /// the controls of its pages.
        /// </summary>
        private static SheerForm Create(string control)
        {
            var folder = Path.Combine(HttpRuntime.AppDomainAppPath, "sitecore modules");
            foreach (var file in Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories))
            {
                var document = new XmlDocument();
                document.Load(file);
                var element = document.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == control);
                var code = element == null ? null : element.SelectSingleNode(".//*[@CodeBeside]") as XmlElement;
                if (code == null)
                {
                    continue;
                }

                var form = new SheerForm { Id = Guid.NewGuid().ToString("N"), Form = (WizardForm)Activator.CreateInstance(Type.GetType(code.GetAttribute("CodeBeside"), true)) };
                foreach (var page in code.ChildNodes.OfType<XmlElement>())
                {
                    form.Pages.Add(Build(page, form.Form));
                    form.Form.Pages.Add(page.GetAttribute("ID"));
                }

                form.Form.Active = form.Form.Pages.First();
                return form;
            }

            return null;
        }

        private static Control Build(XmlElement element, object form)
        {
            var type = typeof(Border).Assembly.GetType("Sitecore.Web.UI.HtmlControls." + element.LocalName) ?? typeof(Border);
            var control = (Control)Activator.CreateInstance(type);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                var property = type.GetProperty(attribute.LocalName);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(control, Convert.ChangeType(attribute.Value, property.PropertyType));
                }
            }

            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement child)
                {
                    control.Controls.Add(Build(child, form));
                }
                else if (node is XmlText)
                {
                    control.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(node.Value)));
                }
            }

            for (var t = form.GetType(); control.ID != null && t != null; t = t.BaseType)
            {
                var field = t.GetField(control.ID, Members | BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType.IsInstanceOfType(control))
                {
                    field.SetValue(form, control);
                    break;
                }
            }

            return control;
        }

        /// <summary>
        /// Sets the controls from the posted form, then goes to the next or previous page or calls the posted method.
        /// </summary>
        private static void Post(SheerForm form, System.Collections.Specialized.NameValueCollection posted, string name)
        {
            foreach (var control in form.Pages.SelectMany(Descendants))
            {
                if (control is Checkbox checkbox)
                {
                    checkbox.Checked = posted[checkbox.ID] != null;
                }
                else if (control is Radiobutton radio && posted[radio.Name] != null)
                {
                    radio.Checked = posted[radio.Name] == radio.Value;
                }
                else if (control is Tabstrip tabs && posted[tabs.ID] != null)
                {
                    tabs.Active = int.Parse(posted[tabs.ID]);
                }
                else if ((control is Edit || control is Memo || control is Combobox) && posted[control.ID] != null)
                {
                    ((Sitecore.Web.UI.HtmlControls.Control)control).Value = posted[control.ID];
                }
                else if (control is HtmlGenericControl input && input.TagName == "input" && input.Attributes["type"] == "checkbox")
                {
                    input.Attributes.Remove("checked");
                    if (posted[input.Attributes["name"] ?? input.ID] != null)
                    {
                        input.Attributes["checked"] = "true";
                    }
                }
            }

            if (name == "next")
            {
                form.Form.Next();
            }
            else if (name == "back")
            {
                form.Form.Back();
            }
            else
            {
                form.Form.GetType().GetMethod(name, Members, null, Type.EmptyTypes, null).Invoke(form.Form, null);
            }
        }

        private static void Render(SheerForm form, TextWriter output, string url)
        {
            foreach (var command in SheerResponse.Commands)
            {
                output.WriteLine("<div class=\"command\">" + HttpUtility.HtmlEncode(command.ToString()) + "</div>");
            }

            output.WriteLine("<form method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">");
            output.WriteLine("<input type=\"hidden\" name=\"__FORMID\" value=\"" + form.Id + "\" />");
            var writer = new HtmlTextWriter(output);
            foreach (var page in form.Pages)
            {
                foreach (var input in Descendants(page).OfType<HtmlGenericControl>().Where(c => c.TagName == "input" && c.Attributes["name"] == null))
                {
                    input.Attributes["name"] = input.ID;
                }

                output.Write(page.ID == form.Form.Active ? "<div class=\"page\">" : "<div class=\"page\" hidden>");
                page.RenderControl(writer);
                output.WriteLine("</div>");
            }

            foreach (var name in new[] { "Back", "Next" })
            {
                var button = (Button)typeof(WizardForm).GetField(name + "Button", Members).GetValue(form.Form);
                output.WriteLine("<button type=\"submit\" name=\"event\" value=\"" + name.ToLowerInvariant() + "\"" + (button.Disabled ? " disabled" : string.Empty) + ">" + HttpUtility.HtmlEncode(button.Header ?? name) + "</button>");
            }

            output.WriteLine("</form>");
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        private class SheerForm
        {
            public string Id { get; set; }

            public WizardForm Form { get; set; }

            public List<Control> Pages { get; } = new List<Control>();
        }
    }
}
