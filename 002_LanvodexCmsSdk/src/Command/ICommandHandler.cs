/*
 * Callbacks CmsSdkClient raises for connection changes, socket errors, every raw message and the
 * two work commands.
 */
using System;

namespace Lanvodex.Cms.Sdk.Command
{
    public interface ICommandHandler
    {
        void OnConnect();
        void OnDisconnected(DisconnectReason reason);
        void OnError(Exception exception);
        void OnMessage(string message);
        void OnGetHtmlCommand(GetHtmlCommand command);
        void OnGetResourceCommand(GetResourceCommand command);
    }
}
