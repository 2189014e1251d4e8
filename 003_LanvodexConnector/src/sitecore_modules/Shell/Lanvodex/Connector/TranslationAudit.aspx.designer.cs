namespace Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector
{
  public partial class TranslationAudit
  {
    protected global::System.Web.UI.WebControls.Literal Profiles;

    protected global::System.Web.UI.WebControls.Literal LanguageOptions;

    protected global::System.Web.UI.WebControls.Literal EventTypes;
  }
}
