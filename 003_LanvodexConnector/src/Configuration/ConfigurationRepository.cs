/*
 * Builds the configuration from the lanvodex config node; the as-cast yields null when the object
 * is of another type.
 */
namespace Lanvodex.Connector.Configuration
{
  using Model;
  using Sitecore.Configuration;

  public class ConfigurationRepository
  {
    public Model.Configuration GetConfiguration()
    {
      return Factory.CreateObject("lanvodex", false) as Model.Configuration;
    }
  }
}
