namespace Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector
{
  public partial class PreviewTranslation
  {
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;

    protected global::System.Web.UI.WebControls.Literal TargetLanguage;

    protected global::System.Web.UI.WebControls.Literal Left;

    protected global::System.Web.UI.WebControls.Literal Right;
  }
}
