/*
 * Shared constants: the ID of the settings item that ModuleSettings reads, the name of the query
 * parameter carrying the impersonation token, and two format strings that simply concatenate their
 * arguments.
 */
namespace Lanvodex.Connector.Remote.Model
{
    using Sitecore.Data;

    public class RemoteConstants
    {
        public static readonly ID ContextItemID = new ID("{7052EE10-4C3F-427A-B342-09E8C02DA0B9}");
        public const char FileUriSeparator = '_';
        public const string FriendlyUrlFormat = "{0}{1}";
        public const string ResourceFormat = "{0}{1}";
        public const string ImpersonationTokenQueryString = "sl_impr";
    }
}
