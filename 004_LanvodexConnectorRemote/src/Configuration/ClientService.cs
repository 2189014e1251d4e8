/*
 * Builds remote clients from translation profiles and keeps their command-channel connections
 * open. Connections are held in a static dictionary that all instances share and that each
 * connect, disconnect and status call locks. ConnectClients and ConnectClient both disconnect
 * before connecting, so they rebuild connections rather than stack them. Connection status is
 * looked up in the same dictionary by project id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Lanvodex.Api;
using Lanvodex.Cms.Sdk;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Remote.Content;
using Lanvodex.Connector.Remote.Model;
using Lanvodex.Connector.Remote.Settings;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Remote.Configuration
{
    /// <summary>
    /// Declares the bulk operations only; single-client connect, disconnect and status checks are
    /// available only on the class.
    /// </summary>
    public interface IClientService
    {
        Item GetClientsRoot();
        IEnumerable<RemoteClient> GetClients();
        void ConnectClients();
        void DisconnectClients();
    }

    public enum ConnectionStatus {
        Connected,
        Disconnected
    }

    public class ClientService : IClientService
    {
        private readonly ModuleSettings settings;
        private readonly ProfileService profileService;
        /// <summary>
        /// Static so that instances created separately, such as those made per command, see the
        /// same connections. It is also the object every lock uses.
        /// </summary>
        private static readonly Dictionary<RemoteClient, CmsSdkClient> connectedClients = new Dictionary<RemoteClient, CmsSdkClient>();

        public ClientService()
        {
            profileService = new ProfileService();
            settings = new ModuleSettings();
        }

        public ClientService(ModuleSettings settings, ProfileService profileService)
        {
            this.profileService = profileService;
            this.settings = settings;
        }

        public virtual Item GetClientsRoot()
        {
            // Reads from the master database rather than the context database.
            return Factory.GetDatabase("master").GetItem(ModuleConstants.ProfilesItemID);
        }

        public IEnumerable<RemoteClient> GetClients()
        {
            var clients = new List<RemoteClient>();
            // When the module is disabled the list is empty, so ConnectClients then only
            // disconnects everything.
            if (!settings.Enabled)
            {
                LanvodexLogger.Log.Warn("Remote is not enabled. No clients will be connected.");
                return clients;
            }
            var profiles = profileService.GetAllProfiles();
            foreach (TranslationProfile profile in profiles)
            {
                var client = new RemoteClient(profile);
                // The first profile for a project id wins. For example, if profiles A and B both
                // use project 7, only A's client is kept and B is logged and skipped.
                if (clients.Any(x => x.ProjectId == client.ProjectId))
                {
                    LanvodexLogger.Log.Warn($"Client with projectId={client.ProjectId} will be skipped as it is already configured.");
                }
                else
                {
                    clients.Add(client);
                }
            }
            return clients;
        }

        public void ConnectClients()
        {
            LanvodexLogger.Log.Info("Started connecting clients for Remote.");
            // DisconnectClients takes the same lock again on this thread, which C# lock allows
            // because it is re-entrant.
            lock (connectedClients) {
                DisconnectClients();
                foreach (RemoteClient client in GetClients()) {
                    Connect(client);
                }
            }
        }

        public void ConnectClient(RemoteClient remoteClient) { 
            LanvodexLogger.Log.Info("Started connecting single client for Remote: " + remoteClient);
            lock (connectedClients) {
                DisconnectClient(remoteClient);
                Connect(remoteClient);
            }
        }

        private void Connect(RemoteClient remoteClient) { 
            try {
                LanvodexLogger.Log.Info($"Connecting client projectId={remoteClient.ProjectId}");
                // Each connection gets its own SDK client aimed at the configured gateway URL,
                // plus a CommandHandler bound to this remote client that receives commands over
                // the opened channel.
                var client = new CmsSdkClient(remoteClient.Auth, remoteClient.ProjectId);
                client.ApiGatewayUrl = settings.ApiUrl; 
                var dispatcher = new CommandHandler(remoteClient, client);
                client.OpenCommandChannel(dispatcher);
                // The entry is recorded only after the channel opens. If any step above throws,
                // nothing is added and the error is only logged, not rethrown.
                connectedClients.Add(remoteClient, client);
            }
            catch(Exception e) {
                LanvodexLogger.Log.Error("Exception when connecting Remote Client", e);
            }
        }

        public void DisconnectClients() { 
            lock(connectedClients) { 
                LanvodexLogger.Log.Info("Disconnecting all Remote clients (called before re-initializing the entire collection).");
                foreach(var connection in connectedClients){ 
                    connection.Value.Disconnect();
                }
                // Clearing after the loop avoids changing the dictionary while enumerating it.
                connectedClients.Clear();
            }
        }

        public void DisconnectClient(RemoteClient client) { 
            lock(connectedClients) { 
                LanvodexLogger.Log.Info($"Disconnecting remote client projectId={client.ProjectId}");
                foreach(var connection in connectedClients){ 
                    // Matching is by project id, so an entry for the same project is disconnected
                    // even when its key is a different RemoteClient object.
                    if (connection.Key.ProjectId == client.ProjectId){ 
                        connection.Value.Disconnect();
                    }
                }
                connectedClients.Remove(client);
            }
        }

        public ConnectionStatus GetConnectionStatus(RemoteClient remoteClient) {
            lock (connectedClients) {
                foreach (var connection in connectedClients) {
                    // Reports Connected only because an entry exists; the state of the SDK channel
                    // itself is not queried.
                    if (connection.Key.ProjectId == remoteClient.ProjectId) {
                        return ConnectionStatus.Connected;
                    }
                }
            }
            return ConnectionStatus.Disconnected;
        }
    }
}
