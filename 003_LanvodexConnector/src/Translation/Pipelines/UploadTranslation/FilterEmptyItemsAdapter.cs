/*
 * Creates a disposable switcher for the named Sitecore site through a virtual method that
 * subclasses can override.
 */
namespace Lanvodex.Connector.Translation.Pipelines.UploadTranslation
{
  using Adapters;
  using Sitecore.Sites;

  public class FilterEmptyItemsAdapter
  {
    public virtual SiteContextSwitcherAdapter CreateSwitcher(string name)
    {
      return new SiteContextSwitcherAdapter(new SiteContextSwitcher(SiteContextFactory.GetSiteContext(name)));
    }
  }
}
