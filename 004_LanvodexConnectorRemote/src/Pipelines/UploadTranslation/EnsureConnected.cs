/*
 * Queue-processing step that, when the module is enabled, checks every translation profile and
 * connects a client for each one whose status is Disconnected; other statuses are left alone.
 */
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Remote.Configuration;
using Lanvodex.Connector.Remote.Model;
using Lanvodex.Connector.Remote.Settings;
using Lanvodex.Connector.Translation.Pipelines.ProcessQueue;
using Lanvodex.Connector.Translation.Profile;
using Sitecore.Pipelines;

namespace Lanvodex.Connector.Remote.Pipelines.UploadTranslation
{
	public class EnsureConnected : IProcessQueueProcessor
	{
		public void Process(ProcessQueueContext args)
		{
			var settings = new ModuleSettings();

			if (settings.Enabled)
			{
				var profileService = new ProfileService();
				var profiles = profileService.GetAllProfiles();
				// Profiles are read again on each run, so newly added profiles get connected here.
				foreach(var profile in profiles)
				{
					var remoteClient = new RemoteClient(profile);
					var clientService = new ClientService();

					if (clientService.GetConnectionStatus(remoteClient) == ConnectionStatus.Disconnected)
					{
						clientService.ConnectClient(remoteClient);
					}
				}
			}
		}
	}
}
