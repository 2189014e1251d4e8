/*
 * Two ribbon commands act on the one selected item: Disconnect closes the remote connection for
 * the item's client, and Reconnect opens it again if the module is enabled. Both resolve the
 * client through the inherited GetClient and do nothing if it is null. Each shows an alert and
 * then reloads the item in the editor.
 */
using System;
using System.Linq;
using Sitecore;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Remote.Configuration;
using Lanvodex.Connector.Remote.Settings;

namespace Lanvodex.Connector.Remote.Commands
{
    /// <summary>
    ///   Disconnect from Remote
    /// </summary>
    [Serializable]
    public class Disconnect : RemoteCommand
    {
        public override void Execute(CommandContext context)
        {
            Assert.ArgumentNotNull(context, "context");
            // The command runs only when exactly one item is selected; no selection, or more than
            // one item, ends it without a message.
            if (context.Items == null || context.Items.Length != 1)
            {
                return;
            }
            var item = context.Items.First();
            var client = GetClient(item);
            // GetClient returns null for a non-profile item whose profile is missing or has no
            // locales, and no alert is shown in that case.
            if(client == null){
                return;
            }
            
            // A new service is enough here because open connections live in a static dictionary
            // shared by every ClientService instance.
            var clientService = new ClientService();
            clientService.DisconnectClient(client);
            SheerResponse.Alert(Translate.Text("Disconnected!"));

            // Asks the client page to reload the same item, language and version, so the editor is
            // shown afresh after the change.
            Sitecore.Context.ClientPage.SendMessage(this, "item:load(id=" + item.ID + ",language=" + item.Language + ",version=" + item.Version + ")");
        }
    }

    /// <summary>
    ///   Reconnect to Remote
    /// </summary>
    [Serializable]
    public class Reconnect : RemoteCommand
    {
        public override void Execute(CommandContext context)
        {
            Assert.ArgumentNotNull(context, "context");
            if (context.Items == null || context.Items.Length != 1)
            {
                return;
            }
            var item = context.Items.First();
            var client = GetClient(item);
            if (client == null)
            {
                return;
            }

            var settings = new ModuleSettings();
            var clientService = new ClientService();
            // The enabled setting is checked here because ConnectClient, unlike GetClients, does
            // not check it.
            if (settings.Enabled)
            {
                // ConnectClient first disconnects any entry with the same project id, so
                // reconnecting replaces an existing connection instead of adding a second one.
                clientService.ConnectClient(client);
                SheerResponse.Alert(Translate.Text("Connected!"));
            }
            else
            {
                SheerResponse.Alert(Translate.Text("Remote is not enabled!"));
            }

            Context.ClientPage.SendMessage(this, "item:load(id=" + item.ID + ",language=" + item.Language + ",version=" + item.Version + ")");
        }
    }
}
