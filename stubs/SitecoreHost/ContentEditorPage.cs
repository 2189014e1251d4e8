// Stand-in for the CMS's Content Editor: POST __PARAMETERS=<message> runs that command on the item and prints what the
// client was told; GET shows the item (ContentEditorView.cs).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Pipelines;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;
using Sitecore.Workflows.Simple;

namespace SitecoreHost
{
    public partial class ContentEditorPage : IHttpHandler
    {
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var request = context.Request;
            var language = Language.Parse(request.QueryString["la"] ?? "en");
            Sitecore.Context.Language = language;
            var item = Factory.GetDatabase(request.QueryString["db"] ?? "master").GetItem(ID.Parse(request.QueryString["id"]), language);
            context.Response.ContentType = "text/html";
            if (item == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            var message = request.Form["__PARAMETERS"];
            if (message == null)
            {
                this.Render(item, context.Response.Output);
                return;
            }

            try
            {
                Run(item, message);
            }
            catch (Exception ex)
            {
                SheerResponse.Alert(ex.Message);
                Sitecore.Diagnostics.Log.Error("Command failed: " + message, ex, this);
            }

            foreach (var command in SheerResponse.Commands)
            {
                context.Response.Output.WriteLine("<div class=\"command\">" + HttpUtility.HtmlEncode(command.ToString()) + "</div>");
            }
        }

        /// <summary>
        /// Runs a message such as <c>lanvodex:download(language=fr-FR)</c>: the CMS's own item commands here, the others
        /// through the command class that the config names.
        /// </summary>
        private static void Run(Item item, string message)
        {
            var match = Regex.Match(message.Trim(), @"^([^(]+)(?:\((.*)\))?$");
            var name = match.Groups[1].Value;
            var parameters = new System.Collections.Specialized.NameValueCollection();
            foreach (var pair in match.Groups[2].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                parameters[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            }

            switch (name)
            {
                // Saves straight through Save, without the saveUI pipeline that Sitecore's
                // item:save command starts.
                case "item:save":
                    Save(item);
                    break;
                case "item:delete":
                    // Deletes at once, with no confirmation such as Sitecore's item:delete asks
                    // for.
                    item.Delete();
                    break;
                case "item:moveto":
                    item.MoveTo(item.Database.GetItem(ID.Parse(parameters["target"])));
                    break;
                case "item:workflow":
                    var command = item.Database.GetItem(ID.Parse(parameters["command"]));
                    var state = item.Database.GetItem(ID.Parse(command["Next state"]));
                    using (new EditContext(item))
                    {
                        item[Sitecore.FieldIDs.WorkflowState] = state.ID.ToString();
                    }

                    // Only the next state's actions run here; Sitecore's simple workflow also runs
                    // the command item's actions and checks that the user may execute the command.
                    Pipeline.Start(state, new WorkflowPipelineArgs(item, null, null));
                    break;
                default:
                    string type;
                    if (!ConfigReader.Commands.TryGetValue(name, out type))
                    {
                        throw new InvalidOperationException("Unknown command: " + name);
                    }

                    var context = new CommandContext(item);
                    context.Parameters.Add(parameters);
                    ((Command)Activator.CreateInstance(Type.GetType(type, true))).Execute(context);
                    break;
            }
        }
    }
}
