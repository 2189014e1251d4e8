/*
 * Opens the Lanvodex dashboard in a new browser window by sending a window.open script through the
 * Sheer response.
 */
namespace Lanvodex.Connector.Commands
{
  using Sitecore.Shell.Framework.Commands;
  using Sitecore.Web.UI.Sheer;

  public class Dashboard : Command
  {
    private const string LanvodexDashboardUrl = "https://dashboard.lanvodex.com/";

    /// <summary>
    /// Executes the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    public override void Execute(CommandContext context)
    {
      SheerResponse.Eval("window.open('" + LanvodexDashboardUrl + "', '_blank');");
    }
  }
}
