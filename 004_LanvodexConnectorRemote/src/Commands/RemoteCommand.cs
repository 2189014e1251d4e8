using System;
using System.Linq;
using Sitecore.Data.Items;
using Sitecore.Shell.Framework.Commands;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Remote.Model;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Remote.Commands
{
    /// <summary>
    ///   Base class for commands used in Remote
    /// </summary>
    public abstract class RemoteCommand : Command
    {
        public override CommandState QueryState(CommandContext context)
        {
            try 
            {
              var item = context.Items.First();
              var client = GetClient(item);
              if (client == null) 
              {
                  // we simply do not show the ribbon command if the item is not a Remote item.
                  return CommandState.Hidden;
              }
            }
            catch(Exception e) 
            {
              LanvodexLogger.Log.Error("Failed to initialize Query State of RemoteCommand", e);
            }
            // else, display the command as normal
            return base.QueryState(context);
        }

        protected RemoteClient GetClient(Item item)
        {
            RemoteClient client;
            // Item is not a template we recognizes
            if (item.TemplateID != ModuleConstants.ProfileTemplateId)
            {
                var profile = new ProfileService().GetProfile(item);
                if (profile == null || !profile.Locales.Any())
                {
                    return null;
                }
                client = new RemoteClient(profile);
            }
            else
            {
                client = new RemoteClient(item);
            }
            return client;
        }
    }
}
