/*
 * Grants access to members of the Sitecore Client Users role and to administrators; everyone else
 * is refused.
 */
namespace Lanvodex.Connector.Security
{
  using Sitecore;

  public class SecurityManager
  {
    public static bool AccessAllowed()
    {
      if (Context.User.IsInRole("sitecore\\Sitecore Client Users"))
      {
        return true;
      }

      if (Context.User.IsAdministrator)
      {
        return true;
      }

      return false;
    }
  }
}
