/*
 * Wraps static Sitecore calls for site context switching, profile lookup and core pipeline runs in
 * virtual methods that subclasses can override.
 */
namespace Lanvodex.Connector.Transfer
{
  using Adapters;
  using Model;
  using Sitecore.Data.Items;
  using Sitecore.Pipelines;
  using Sitecore.Sites;
  using Translation.Pipelines.ImportItemXml;
  using Translation.Profile;

  public class XmlImporterAdapter
  {
    public virtual SiteContextSwitcherAdapter CreateSwitcher(string name)
    {
      // The caller must dispose the result, and the named site stays switched until then.
      return new SiteContextSwitcherAdapter(new SiteContextSwitcher(SiteContextFactory.GetSiteContext(name)));
    }

    public virtual TranslationProfile GetProfile(Item item)
    {
      return new ProfileService().GetProfile(item);
    }

    public virtual void RunCorePipeline(string name, ImportItemXmlArgs args)
    {
      CorePipeline.Run(name, args);
    }
  }
}
