// Stand-in for the CMS's Content Editor: the item's page (warnings, gutter, ribbon chunks, fields, children) and its saving
// (fields posted as field:<name>, checked first by the validation rules of the fields' definitions).
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using Sitecore.Configuration;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Data.Validators;
using Sitecore.Pipelines;
using Sitecore.Pipelines.GetContentEditorWarnings;
using Sitecore.Shell.Applications.ContentEditor.Gutters;
using Sitecore.Shell.Applications.ContentEditor.Ribbons.Chunks;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;

namespace SitecoreHost
{
    public partial class ContentEditorPage
    {
        private const string Editor = "/sitecore/content/Applications/Content Editor/";

        private static void Save(Item item)
        {
            var form = HttpContext.Current.Request.Form;
            var values = form.AllKeys.Where(k => k != null && k.StartsWith("field:")).ToDictionary(k => k.Substring(6), k => form[k]);
            foreach (var pair in values)
            {
                var field = item.Fields[pair.Key];
                var definition = field == null ? null : item.Database.GetItem(field.ID);
                foreach (var rule in definition == null ? new Item[0] : ((MultilistField)definition.Fields["__Validation Rules"]).GetItems())
                {
                    var validator = (BaseValidator)Activator.CreateInstance(Type.GetType(rule["Type"], true));
                    validator.ControlValidationValue = pair.Value;
                    // Only CriticalError stops the save here, and a FatalError result lets it go
                    // ahead; in Sitecore a critical error only warns before saving and a fatal
                    // error blocks it.
                    if (validator.Validate() == ValidatorResult.CriticalError)
                    {
                        SheerResponse.Alert(validator.Name + ": the field \"" + pair.Key + "\" has an invalid value. The item was not saved.");
                        return;
                    }
                }
            }

            using (new EditContext(item))
            {
                foreach (var pair in values)
                {
                    item[pair.Key] = pair.Value;
                }
            }
        }

        private void Render(Item item, TextWriter writer)
        {
            var core = Factory.GetDatabase("core");
            var output = new HtmlTextWriter(writer);
            output.Write("<h1>" + HttpUtility.HtmlEncode(item.Paths.FullPath) + "</h1>");
            var args = new GetContentEditorWarningsArgs(item);
            CorePipeline.Run("getContentEditorWarnings", args);
            foreach (var warning in args.Warnings)
            {
                output.Write("<div class=\"warning\"><img src=\"/~/icon/" + warning.Icon + "\" /><b>" + HttpUtility.HtmlEncode(warning.Title) + "</b><div>" + warning.Text + "</div></div>");
            }

            output.Write("<div class=\"gutter\">");
            foreach (var gutter in core.GetItem(Editor + "Gutters").Children)
            {
                output.Write(((GutterRenderer)Activator.CreateInstance(Type.GetType(gutter["Type"], true))).Render(item));
            }

            output.Write("</div><div class=\"ribbon\">");
            foreach (var chunk in core.GetItem(Editor + "Ribbons/Chunks").Children)
            {
                Chunk.Render(output, chunk, new CommandContext(item));
            }

            // Every configured command that is not Hidden gets a button; Sitecore's ribbon shows
            // only the buttons its ribbon items name.
            foreach (var command in ConfigReader.Commands)
            {
                if (((Command)Activator.CreateInstance(Type.GetType(command.Value, true))).QueryState(new CommandContext(item)) != CommandState.Hidden)
                {
                    output.Write("<button data-command=\"" + command.Key + "\">" + command.Key + "</button>");
                }
            }

            output.Write("</div>");
            foreach (var field in item.Fields)
            {
                output.Write("<div class=\"field\"><label>" + HttpUtility.HtmlEncode(field.Name) + "</label><div>" + HttpUtility.HtmlEncode(field.Value) + "</div></div>");
            }

            foreach (var child in item.Children)
            {
                output.Write("<a class=\"child\" href=\"?id=" + HttpUtility.UrlEncode(child.ID.ToString()) + "&amp;la=" + item.Language.Name + "\">" + HttpUtility.HtmlEncode(child.Name) + "</a>");
            }
        }
    }
}
