namespace Lanvodex.Connector.Commands
{
  using Sitecore.Shell.Framework;
  using Sitecore.Shell.Framework.Commands;

  /// <summary>
  ///   Opens the audit trail
  /// </summary>
  public class Audit : Command
  {

    #region Constants and Fields

    private const string AuditTrailApplicationName = "Audit Trail";

    #endregion

    #region Public Methods

    /// <summary>
    ///   Executes the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    public override void Execute(CommandContext context)
    {
      Windows.RunApplication(AuditTrailApplicationName);
    }

    #endregion
  }
}
