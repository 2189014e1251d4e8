// Stand-in for the host CMS's theme mapping: an icon path becomes the shell's icon URL (/~/icon/...).
namespace Sitecore.Resources
{
    public static class Themes
    {
        public static string MapTheme(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith("/"))
            {
                return path ?? string.Empty;
            }

            return "/~/icon/" + path;
        }
    }
}
