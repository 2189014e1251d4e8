/*
 * Receives websocket callbacks for one remote client and answers its two content commands.
 * Connection events are only logged. Authentication errors and server-enforced disconnects also
 * hand the client to ClientService for disconnection. An HTML request gets a public URL and a
 * rendered body from ContentProvider before SendHtml, and a resource request fills a
 * ResourceUpload before SendFile. Both report a failure through SendError with the request's uri
 * and rid, so the remote side can match the reply to its command.
 */
using Lanvodex.Cms.Sdk;
using Lanvodex.Cms.Sdk.Command;
using Lanvodex.Cms.Sdk.Model;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Remote.Configuration;
using Lanvodex.Connector.Remote.Model;
using Lanvodex.Connector.Remote.Settings;
using System;

namespace Lanvodex.Connector.Remote.Content
{
    public class CommandHandler : ICommandHandler
	{
		private readonly RemoteClient remoteClient;
	    private readonly CmsSdkClient sdkClient;
	    /// <summary>
	    /// One ContentProvider is created per handler and reused for every command it receives.
	    /// </summary>
	    private readonly ContentProvider contentProvider;

		public CommandHandler(RemoteClient remoteClient, CmsSdkClient sdkClient)
		{
            this.contentProvider = new ContentProvider();
			this.remoteClient = remoteClient;
	        this.sdkClient = sdkClient;
		}

		public void OnConnect()
		{
			LanvodexLogger.Log.Info($"Websocket connected {this.remoteClient}");
		}

		/// <summary>
		/// Only the two explicit reasons lead to a DisconnectClient call; for any other reason this
		/// method only logs and leaves the client as it is.
		/// </summary>
		public void OnDisconnected(DisconnectReason reason)
		{
			var clientService = new ClientService();

            switch (reason)
            {
                case DisconnectReason.AuthenticationError:
                    LanvodexLogger.Log.Info($"Websocket disconnected: {this.remoteClient.ProjectId}. Reason: Authentication Error.");
                    clientService.DisconnectClient(this.remoteClient);
                    break;
                case DisconnectReason.ServerEnforcedDisconnect:
                    LanvodexLogger.Log.Info($"Websocket disconnected: {this.remoteClient.ProjectId}. Reason: Server-enforced disconnect.");
                    clientService.DisconnectClient(this.remoteClient);
                    break;
                default:
                    LanvodexLogger.Log.Info($"Websocket disconnected: {this.remoteClient.ProjectId}. Reason: Unknown Erron. Will try to reconnect.");
                    break;
            }
        }

	    public void OnError(Exception exception)
		{
            LanvodexLogger.Log.Error("Websocket error", exception);
		}

		public void OnMessage(string message)
		{
            LanvodexLogger.Log.Debug($"Websocket message received: {message}");
		}

	    public void OnGetHtmlCommand(GetHtmlCommand command)
	    {
            LanvodexLogger.Log.Info($"Remote: received GetHtmlCommand. projectId={this.remoteClient.ProjectId}, uri=\"{command.uri}\"");

	        try
	        {
	            var settings = new ModuleSettings();

	            // rid echoes the request id so the reply pairs with its command; baseUrl is the
	            // configured server URL, which can be empty.
	            var html = new HtmlUpload
	            {
	                baseUrl = settings.ServerUrl,
	                rid = command.rid
	            };

	            // This is empty when the queue has no entry for the URI, but processing still
	            // continues, and GetItemContent then throws for that same missing entry.
	            html.publicUrl = this.contentProvider.GetPublicUrl(command.uri);
                LanvodexLogger.Log.Debug($"Remote: public URL for requested item. projectId={this.remoteClient.ProjectId}, URL=\"{html.publicUrl}\"");

                this.contentProvider.GetItemContent(command.uri, html);

                this.sdkClient.SendHtml(html);

                LanvodexLogger.Log.Debug($"Remote: responded to GetHtmlCommand. projectId={this.remoteClient.ProjectId}, uri=\"{command.uri}\"");
            }
	        catch (Exception ex)
	        {
	            // Any failure is sent back as an error for this uri and rid and is not rethrown,
	            // including the exceptions ContentProvider throws for a missing entry, language,
	            // item, profile or layout.
	            this.sdkClient.SendError(command.uri, command.rid, ex.Message);
	            LanvodexLogger.Log.Error($"Remote: failed to respond to GetHtmlCommand. projectId={this.remoteClient.ProjectId}, uri=\"{command.uri}\"", ex);
	        }
        }

		public void OnGetResourceCommand(GetResourceCommand command)
		{
            LanvodexLogger.Log.Info($"Remote: received GetResourceCommand. projectId={this.remoteClient.ProjectId}, uri=\"{command.uri}\"");

            var resourceUpload = new ResourceUpload
	        {
	            rid = command.rid
	        };

	        try
	        {
                // GetResource throws for URLs on another server or with a non-HTTP scheme, and
                // that exception lands in the error reply below.
                this.contentProvider.GetResource(command.uri, resourceUpload);
	            this.sdkClient.SendFile(resourceUpload);

	            LanvodexLogger.Log.Info($"Remote: responded to GetResourceCommand. projectId={this.remoteClient.ProjectId}, uri=\"{command.uri}\"");
            }
	        catch (Exception ex)
	        {
	            this.sdkClient.SendError(command.uri, command.rid, ex.Message);
	            LanvodexLogger.Log.Error($"Remote: failed to respond to GetResourceCommand. projectId={this.remoteClient.ProjectId}, uri=\"{command.uri}\"", ex);
	        }
        }
	}
}
