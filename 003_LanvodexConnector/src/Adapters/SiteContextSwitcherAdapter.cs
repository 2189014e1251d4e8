/*
 * Wraps a Sitecore site context switcher in a disposable type that passes disposal through to it.
 */
namespace Lanvodex.Connector.Adapters
{
  using System;
  using Sitecore.Sites;

  public class SiteContextSwitcherAdapter : IDisposable
  {
    private readonly SiteContextSwitcher instance;

    public SiteContextSwitcherAdapter(SiteContextSwitcher siteContextSwitcher)
    {
      this.instance = siteContextSwitcher;
    }

    public void Dispose()
    {
      // A null switcher makes disposal a no-op.
      if (this.instance != null)
      {
        this.instance.Dispose();
      }
    }
  }
}
