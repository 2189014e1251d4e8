/*
 * Declares a one-method contract for pipeline processors that receive GetItemForContextArgs and
 * work on them in Process.
 */
namespace Lanvodex.Connector.Remote.Pipelines.GetItemForContext
{
    using Sitecore;
    using Sitecore.Data.Items;
    using Sitecore.Pipelines;
    using Sitecore.Shell.Applications.ContentEditor.Ribbons.Chunks;

    public interface IGetItemForContextProcessor
    {
        void Process(GetItemForContextArgs args);
    }
}
