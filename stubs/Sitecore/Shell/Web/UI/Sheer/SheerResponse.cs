// Stand-in for the host CMS's Sheer response: records what it is told in the request's Context.Items, for the shell host to print.
using System.Collections.Generic;
using System.IO;
using System.Web.UI;

namespace Sitecore.Web.UI.Sheer
{
    public static class SheerResponse
    {
        public static List<ClientCommand> Commands
        {
            get { return RequestItem("sc_commands", () => new List<ClientCommand>()); }
        }

        public static void Alert(string text)
        {
            Record("alert", text);
        }

        public static void Confirm(string text)
        {
            Record("confirm", text);
        }

        public static void Eval(string script)
        {
            Record("eval", script);
        }

        public static void ShowModalDialog(string url, string width, string height, string message, bool response)
        {
            Record("showModalDialog", url, width, height, message, response.ToString());
        }

        public static void Refresh(Control control)
        {
            var writer = new StringWriter();
            control.RenderControl(new HtmlTextWriter(writer));
            Record("refresh", control.ID, writer.ToString());
        }

        internal static void Record(string command, params string[] values)
        {
            Commands.Add(new ClientCommand(command, values));
        }

        internal static T RequestItem<T>(string key, System.Func<T> create)
        {
            if (!(Context.Items[key] is T value))
            {
                Context.Items[key] = value = create();
            }

            return value;
        }
    }

    public class ClientCommand
    {
        public ClientCommand(string command, string[] values)
        {
            this.Command = command;
            this.Values = values;
        }

        public string Command { get; private set; }

        public string[] Values { get; private set; }

        public override string ToString()
        {
            return this.Command + ": " + string.Join(" | ", this.Values);
        }
    }
}
