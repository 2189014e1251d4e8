// Stand-in for the host CMS's well-known IDs (the connector reads TemplateIDs through Sitecore.Data); the stand-in's item data uses these IDs.
using Sitecore.Data;

namespace Sitecore
{
    public static class ItemIDs
    {
        public static readonly ID RootID = new ID("{DFD7A1D3-2989-4865-81E8-6AEAF8A40BE6}");
    }

    public static class FieldIDs
    {
        public static readonly ID LayoutField = new ID("{8D5C4AA3-8944-493B-B8B1-F97B0E9537FA}");

        public static readonly ID FinalLayoutField = new ID("{43FE1917-D17F-4F3F-B332-A83CF3C76C00}");

        public static readonly ID Workflow = new ID("{AC057930-F161-405B-8491-B86109210C5E}");

        public static readonly ID WorkflowState = new ID("{BBAC2C5C-5F0A-422A-9BD6-A5031691A3A4}");
    }

    public static class Globals
    {
        public static Sitecore.Links.LinkDatabase LinkDatabase { get; } = new Sitecore.Links.LinkDatabase();
    }

    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : System.Attribute
    {
    }
}

namespace Sitecore.Data
{
    public static class TemplateIDs
    {
        public static readonly ID MediaFolder = new ID("{8F9FB0D0-9167-4603-A99B-857C76B3649A}");

        // A template's fields are its descendants of this template; every template also has the standard template's fields.
        public static readonly ID TemplateField = new ID("{A4EE514D-067B-4DE7-8267-37B55D16D879}");

        public static readonly ID StandardTemplate = new ID("{07292103-2C2B-4DFC-ABDD-8C0D8B223A59}");
    }
}
