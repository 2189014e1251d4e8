// Stand-in for the host CMS's UIUtil: turns a "control:Name" reference into the shell URL hosting that XML control.
namespace Sitecore
{
    public static class UIUtil
    {
        public static string GetUri(string uri)
        {
            return uri.StartsWith("control:") ? "/sitecore/shell/default.aspx?xmlcontrol=" + uri.Substring("control:".Length) : uri;
        }
    }
}
