/*
 * Renders a ribbon panel showing whether the selected item's remote client is connected. It draws
 * only for exactly one selected item in the master database. A profile item builds the client from
 * its own fields, and any other item uses its resolved translation profile. Any exception while
 * rendering is logged and swallowed, so the rest of the ribbon still draws.
 */
using System;
using System.Linq;
using Sitecore;

namespace Lanvodex.Connector.Remote.Panels
{
	using System.Web.UI;
	using Sitecore.Data.Items;
	using Sitecore.Shell.Framework.Commands;
	using Sitecore.Shell.Web.UI.WebControls;
	using Sitecore.StringExtensions;
	using Sitecore.Web.UI.WebControls.Ribbons;
	using Lanvodex.Connector.Diagnostics;
	using Lanvodex.Connector.Model;
	using Lanvodex.Connector.Remote.Configuration;
	using Lanvodex.Connector.Remote.Model;
	using Lanvodex.Connector.Translation;
	using Lanvodex.Connector.Translation.Profile;

    public class Status : RibbonPanel
    {
        /// <summary>
        /// {0} is the icon path and {1} the label text.
        /// </summary>
        private const string StatusTemplate = "<a href=\"#\" class=\"scRibbonToolbarLargeButton\"><img src=\"{0}\" class=\"scRibbonToolbarLargeButtonIcon\" border=\"0\"><span class=\"header\">{1}</span></a>";

        public override void Render(HtmlTextWriter output, Ribbon ribbon, Item button, CommandContext context)
        {
            try
            {
                this.RenderPanel(output, context);
            }
            catch (Exception exception)
            {
                LanvodexLogger.Log.Error("Failed to render TranslationStatus RibbonPanel", exception);
            }
        }

        private void RenderPanel(HtmlTextWriter output, CommandContext context)
        {
            // With no selection or several selected items, nothing is rendered and Enabled is left
            // unchanged.
            if (context.Items.Length != 1)
            {
                return;
            }

            var item = context.Items.First();

            if (item.Database.Name != "master")
            {
                return;
            }

            RemoteClient remoteClient;

            if (item.TemplateID != ModuleConstants.ProfileTemplateId)
            {
                var profileService = new ProfileService();
                var profile = profileService.GetProfile(item);
                // An item with no profile, or with a profile that has no locales, disables the
                // panel and renders nothing.
                if (profile == null || !profile.Locales.Any())
                {
                    this.Enabled = false;
                    return;
                }

                remoteClient = new RemoteClient(profile);
            }
            else
            {
                remoteClient = new RemoteClient(item);
            }
            
            var clientService = new ClientService();
            // Any status other than Connected, not only Disconnected, shows the disconnected icon.
            var connectionStatus = clientService.GetConnectionStatus(remoteClient);

            output.Write(connectionStatus == ConnectionStatus.Connected
                ? StatusTemplate.FormatWith("/sitecore modules/Shell/Lanvodex.Connector/icons/cloud-computing 16.png", "Connected")
                : StatusTemplate.FormatWith("/sitecore modules/Shell/Lanvodex.Connector/icons/cloud-computing-2 16.png", "Disconnected"));
        }
    }
}
