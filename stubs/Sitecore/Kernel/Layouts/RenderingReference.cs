// Stand-in for the host CMS's layout renderings: one rendering of an item's layout field and its settings.
namespace Sitecore.Layouts
{
    public class RenderingReference
    {
        public RenderingReference(string dataSource)
        {
            this.Settings = new RenderingSettings { DataSource = dataSource };
        }

        public RenderingSettings Settings { get; private set; }
    }

    public class RenderingSettings
    {
        public string DataSource { get; set; }
    }
}
