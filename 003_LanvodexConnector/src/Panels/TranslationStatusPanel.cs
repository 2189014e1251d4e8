/*
 * An Experience Editor ribbon control that shows the same translation status strip as the content
 * editor panel. It loads the requested item version from master and wraps it in a CommandContext.
 * It then delegates to TranslationStatus with the translate buttons turned off, inside a div that
 * carries the control's own attributes.
 */
using System.Web.UI;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.ExperienceEditor.Speak.Ribbon;
using Sitecore.Globalization;
using Sitecore.Mvc.Presentation;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web;
using Version = Sitecore.Data.Version;

namespace Lanvodex.Connector.Panels
{
  public class TranslationStatusPanel : RibbonComponentControlBase
  {
    protected const string DefaultDataBind = "visible: isVisible, enabled: isEnabled";

    public TranslationStatusPanel()
    {
      this.InitializeControl();
    }

    public TranslationStatusPanel(RenderingParametersResolver parametersResolver) : base(parametersResolver)
    {
      Assert.ArgumentNotNull(parametersResolver, "parametersResolver");
      this.InitializeControl();
    }

    /// <summary>
    /// Reads itemId and la from the query string, with la defaulting to en. ID.Parse needs itemId
    /// to hold a valid ID.
    /// </summary>
    protected Item CurrentItem
    {
      get
      {
        var itemId = WebUtil.GetQueryString("itemId", string.Empty);
        var lang = Language.Parse(WebUtil.GetQueryString("la", "en"));

        return Factory.GetDatabase("master").GetItem(ID.Parse(itemId),
          lang);
      }
    }

    protected void InitializeControl()
    {
      this.Class = "sc-chunk";
      this.Style.Add("padding", "5px");
      this.DataBind = string.Empty;
      this.HasNestedComponents = true;
    }

    protected override void Render(HtmlTextWriter output)
    {
      base.Render(output);
      this.AddAttributes(output);
      output.RenderBeginTag(HtmlTextWriterTag.Div);
      var commandContext = new CommandContext(this.CurrentItem);

      new TranslationStatus() { RenderTranslateButton = false }.Render(output, null, null, commandContext);

      output.RenderEndTag();
    }

  }
}
