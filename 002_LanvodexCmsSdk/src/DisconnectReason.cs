/*
 * Why the command channel closed; None lets the client reconnect automatically.
 */
namespace Lanvodex.Cms.Sdk
{
    public enum DisconnectReason
    {
        None,
        AuthenticationError,
        ServerEnforcedDisconnect
    }
}
