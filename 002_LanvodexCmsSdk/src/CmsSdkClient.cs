/*
 * Connects to the CMS gateway over a WebSocket command channel, hands parsed commands to an
 * ICommandHandler, and posts HTML, files or error reports back over HTTP through UploadManager.
 * OpenCommandChannel fills in the channel URIs and must run before the Send methods, which format
 * UploadChannelUri. After a close, a one-shot timer reopens the same socket after 60 seconds
 * unless disconnectReason records a permanent reason.
 */
using Newtonsoft.Json;
using Lanvodex.Cms.Sdk.Command;
using Lanvodex.Cms.Sdk.Model;
using Lanvodex.Cms.Sdk.Upload;
using Lanvodex.Api.Authentication;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using WebSocket4Net;
using SuperSocket.ClientEngine;

namespace Lanvodex.Cms.Sdk
{
	public class CmsSdkClient
	{
        /// <summary>
        /// Starts as None; either permanent value makes websocket_Closed drop the timer and
        /// ReconnectTimerCallback skip reconnecting, and nothing in this class resets it.
        /// </summary>
        private DisconnectReason disconnectReason;
        private Timer reconnectTimer;

		private ICommandHandler handler;
        private IAuthenticationStrategy auth;
        private WebSocket websocket;

		private const string DEFAULT_API_GATEWAY_URL = "https://api-gateway.example";

		private const int DefaultPingInterval = 20;
        /// <summary>
        /// Composite format: {0} receives the token from auth.GetToken() and {1} the project id; a
        /// custom CommandChannelUri needs the same placeholders.
        /// </summary>
        private const string DefaultCommandChannelPath = "/command/websocket?tokenType=Bearer&accessToken={0}&projectId={1}";
		/// <summary>
		/// {0} is the project id and {1} the resource id, in the order GetUploadChannelUri passes
		/// them.
		/// </summary>
		private const string DefaultUploadChannelPath = "/upload?projectId={0}&rid={1}";
		private const int DefaultReconnectTimeout = 60000;

		private string apiGatewayUrl;

		public string ProjectId { get; set; }
        public string CommandChannelUri { get; set; }
        public string UploadChannelUri { get; set; }
		public IUploadManager UploadManager { get; set; }

		public string ApiGatewayUrl {
			get { return string.IsNullOrEmpty(apiGatewayUrl) ? DEFAULT_API_GATEWAY_URL : apiGatewayUrl; }
			set { apiGatewayUrl = value; }
		}

		public CmsSdkClient(IAuthenticationStrategy auth, string projectId)
		{
			// Assigns the static, process-wide protocol set, replacing earlier flags for all
			// requests in the process, not only this client's.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			this.auth = auth;
			ProjectId = projectId;
			UploadManager = new UploadManager();
		}

		public string GetUploadChannelUri(string rid)
		{
			// Throws if UploadChannelUri is still null. With the default path, project p1 and rid
			// r7, the result ends in /upload?projectId=p1&rid=r7.
			return string.Format(UploadChannelUri, ProjectId, rid);
		}

		public void OpenCommandChannel(ICommandHandler commandHandler)
		{
			// Each URI is built only while empty, so later calls keep the first value; Replace
			// turns the gateway's https scheme into wss.
			CommandChannelUri = string.IsNullOrEmpty(CommandChannelUri) ? string.Format("{0}{1}", ApiGatewayUrl.Replace("https", "wss"), DefaultCommandChannelPath) : CommandChannelUri;
			UploadChannelUri = string.IsNullOrEmpty(UploadChannelUri) ? string.Format("{0}{1}", ApiGatewayUrl, DefaultUploadChannelPath) : UploadChannelUri;

            handler = commandHandler;

            // The token is read once here; reconnects call Open on this same socket, so they reuse
            // this URI and token.
            websocket = new WebSocket(string.Format(CommandChannelUri, auth.GetToken(), ProjectId));
            websocket.Opened += new EventHandler(websocket_Opened);
            websocket.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(websocket_Error);
            websocket.Closed += new EventHandler(websocket_Closed);
            websocket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(OnMessageReceived);

            websocket.EnableAutoSendPing = true;
            websocket.AutoSendPingInterval = DefaultPingInterval;
            OpenConnection();
		}

        private void OpenConnection()
        {
            websocket.Open();
            // OnConnect is called right after Open returns, not from the Opened event, and again
            // on every reconnect attempt.
            handler.OnConnect();
        }

        public ApiResponse SendFile(ResourceUpload resourceUpload)
		{
			return UploadManager.UploadFile(GetUploadChannelUri(resourceUpload.rid), resourceUpload.file, resourceUpload.headers);
		}

		public ApiResponse SendHtml(HtmlUpload htmlUpload)
		{
			return UploadManager.UploadData(GetUploadChannelUri(htmlUpload.rid), JsonConvert.SerializeObject(htmlUpload));
		}

		public bool SendError(string uri, string rid, string message)
		{
			// Any exception, such as a null upload URI or a failed request, becomes false; the
			// returned ApiResponse is not examined.
			try
			{
				Error errorMsg = new Error()
				{
					state = "error",
					uri = uri,
					rid = rid,
					httpCode = 500,
					messages = new string[] { message }
				};

				UploadManager.UploadData(GetUploadChannelUri(rid), JsonConvert.SerializeObject(errorMsg));
			}
			catch { return false; }

			return true;
		}

        public void Disconnect()
        {
            // Set before Close so websocket_Closed sees a permanent reason; if the socket is not
            // open, the flag alone still stops a pending reconnect.
            disconnectReason = DisconnectReason.ServerEnforcedDisconnect;
            if (websocket.State == WebSocketState.Open)
            {
                websocket.Close("Disconnect command received from client. Disconnecting permanently.");
            }
        }

        private void websocket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            handler.OnError(e.Exception);
        }

        private void websocket_Closed(object sender, EventArgs e)
        {
            if (reconnectTimer == null)
            {
                reconnectTimer = new Timer(ReconnectTimerCallback);
            }

            // A permanent reason disposes the timer, which also cancels a pending due time; with
            // None the timer is re-armed.
            if (disconnectReason == DisconnectReason.ServerEnforcedDisconnect || disconnectReason == DisconnectReason.AuthenticationError)
            {
                reconnectTimer.Dispose();
                reconnectTimer = null;
            }
            else
            {
                // Due time 60000 ms with an infinite period fires once, 60 seconds after this
                // close; each close re-arms it.
                reconnectTimer.Change(DefaultReconnectTimeout, Timeout.Infinite);
            }

            handler.OnDisconnected(disconnectReason);
        }

        void ReconnectTimerCallback(object state)
        {
            // Skips the attempt if the socket is already open or still connecting, or if a
            // permanent disconnect came after the timer was armed.
            if (websocket.State == WebSocketState.Connecting || websocket.State == WebSocketState.Open
                || disconnectReason == DisconnectReason.ServerEnforcedDisconnect || disconnectReason == DisconnectReason.AuthenticationError)
            {
                return;
            }
            OpenConnection();
        }
        private void websocket_Opened(object sender, EventArgs e)
        {
            Console.WriteLine("Socket opened.");
        }

        public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            Console.WriteLine("[Thread # " + Thread.CurrentThread.ManagedThreadId + "] Received: " + e.Message);

            handler.OnMessage(e.Message);

            CommandParser commandParser = new CommandParser();
            // Parse returns null for an unknown cmd, which falls through to the unknown-command
            // error; malformed JSON throws here before any branch runs.
            BaseCommand command = commandParser.Parse(e.Message);

            if (command is AuthenticationError)
            {
                handler.OnError(new System.Security.Authentication.AuthenticationException("Authentication failed."));
                disconnectReason = DisconnectReason.AuthenticationError;
                websocket.Close("Authentication failed. Disconnecting permanently.");
            }
            else if (command is GetHtmlCommand)
            {
                // Runs on the default scheduler without waiting; an exception from the handler
                // stays in the Task and is not passed to OnError.
                Task.Factory.StartNew(()=> {
                    handler.OnGetHtmlCommand((GetHtmlCommand)command);
                });
            }
            else if (command is GetResourceCommand)
            {
                Task.Factory.StartNew(() =>
                {
                    handler.OnGetResourceCommand((GetResourceCommand)command);
                });
            }
            else if (command is AuthenticationSuccess)
            {
                Console.WriteLine("Authentication successful.");
            }
            else if (command is Disconnect)
            {
                // As with the authentication case, the reason is set before Close so no reconnect
                // follows.
                disconnectReason = DisconnectReason.ServerEnforcedDisconnect;
                websocket.Close("Disconnect command received. Disconnecting permanently.");
            }
            else
            {
                handler.OnError(new Exception("Unknown command received."));
            }
        }
	}
}
