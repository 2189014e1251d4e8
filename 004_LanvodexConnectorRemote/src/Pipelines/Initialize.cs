/*
 * Startup pipeline step that connects all configured clients through ClientService; any failure is
 * logged and swallowed so startup continues.
 */
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Remote.Configuration;
using System;
using Sitecore.Pipelines;

namespace Lanvodex.Connector.Remote.Pipelines
{
	public class Initialize
	{
		public void Process(PipelineArgs args)
		{
			try
			{
				var clientService = new ClientService();

				clientService.ConnectClients();
			}
			catch (Exception ex)
			{
				LanvodexLogger.Log.Error("Failed to initialize Lanvodex.Connector.Remote", ex);
			}
			
		}
	}
}
