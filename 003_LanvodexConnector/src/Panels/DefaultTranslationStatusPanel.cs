/*
 * A ribbon panel whose base class picks a renderer from a fixed type map: TranslationStatusPanel
 * for Experience Editor ribbon components and TranslationStatus for the classic RibbonPanel. Both
 * renderer instances are static and shared.
 */
namespace Lanvodex.Connector.Panels
{
  using Sitecore.Collections;
  using Sitecore.ExperienceEditor.Speak.Ribbon;
  using Sitecore.Shell.Web.UI.WebControls;

  public class DefaultTranslationStatusPanel : CustomRibbonPanel
  {
    private static readonly SafeDictionary<System.Type, object> StatusPanels = new SafeDictionary<System.Type, object>
    {
      {typeof(RibbonComponentControlBase), new TranslationStatusPanel()},
      {typeof(RibbonPanel), new TranslationStatus()}
    };

    protected override SafeDictionary<System.Type, object> Panels
    {
      get
      {
        return StatusPanels;
      }
    }
  }
}
