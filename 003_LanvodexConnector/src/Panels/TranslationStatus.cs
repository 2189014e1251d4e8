/*
 * Renders the translation status strip in the content editor ribbon for one master-database item.
 * RenderPanel looks up the item's settings profile and writes Translate and Cancel buttons that
 * post lanvodex commands. It then switches to the source-language version and emits the profile's
 * locales two per table. RenderLanguage builds each row from the queue entries for one
 * source/target pair, and StatusRenderer writes the cells. Exceptions are logged rather than
 * passed up to the ribbon.
 */
namespace Lanvodex.Connector.Panels
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Web.UI;
  using Diagnostics;
  using Sitecore;
  using Sitecore.Data.Items;
  using Sitecore.Data.Managers;
  using Sitecore.Globalization;
  using Sitecore.Shell.Framework.Commands;
  using Sitecore.Shell.Web.UI.WebControls;
  using Sitecore.Web.UI.WebControls.Ribbons;
  using Sitecore.StringExtensions;
  using Connector.Extensions;
  using Connector.Model;
  using Connector.Translation.Profile;
  using Connector.Translation.Renderers;

  public class TranslationStatus : RibbonPanel
  {
    /// <summary>
    /// The placeholders are {0} icon path, {1} translated label and {2} tooltip. A click posts
    /// lanvodex:send() through scForm.
    /// </summary>
    private const string TranslateButtonTemplate = "<a href=\"#\" style=\"float: left;\" class=\"scRibbonToolbarLargeButton\" onclick=\"javascript:return scForm.postEvent(this,event,'lanvodex:send()')\"><img src=\"{0}\" class=\"scRibbonToolbarLargeButtonIcon\" border=\"0\"  title=\"{2}\"><span class=\"header\">{1}</span></a>";

    /// <summary>
    /// Same markup as the translate button, but it posts lanvodex:cancel().
    /// </summary>
    private const string CancelButtonTemplate = "<a href=\"#\" style=\"float: left;\" class=\"scRibbonToolbarLargeButton\" onclick=\"javascript:return scForm.postEvent(this,event,'lanvodex:cancel()')\"><img src=\"{0}\" class=\"scRibbonToolbarLargeButtonIcon\" border=\"0\"  title=\"{2}\"><span class=\"header\">{1}</span></a>";

    /// <summary>
    /// When false, only the language rows are drawn; TranslationStatusPanel sets it to false.
    /// </summary>
    public bool RenderTranslateButton { get; set; }

    public TranslationStatus()
    {
      this.RenderTranslateButton = true;
    }

    public override void Render(HtmlTextWriter output, Ribbon ribbon, Item button, CommandContext context)
    {
      try
      {
        RenderPanel(output, context);
      }
      catch (Exception exception)
      {
        LanvodexLogger.Log.Error("Failed to render TranslationStatus RibbonPanel", exception);
      }
    }

    private void RenderPanel(HtmlTextWriter output, CommandContext context)
    {
      // Nothing is drawn unless exactly one item is selected and it comes from the master
      // database.
      if (context.Items.Length != 1)
        return;
      var item = context.Items.First();
      if (item.Database.Name != "master")
        return;
      
      var profileService = new ProfileService();
      var profile = profileService.GetProfile(item);

      // A missing profile, or one with no locales, shows a prompt instead of buttons or rows.
      if (profile == null || !profile.Locales.Any())
      {
        output.Write("<div class=\"scRibbonToolbarSmallButtons\" style=\"padding-right: 5px; padding-left: 5px;\">");
        output.Write(Translate.Text("Create a settings profile for item translating."));
        output.Write("</div>");

        return;
      }

      var translationQueue = new TranslationQueue();
      var upload = translationQueue.GetAllItems(item.ID).ToList();

      if (this.RenderTranslateButton)
      {
        output.Write(TranslateButtonTemplate.FormatWith(
            "/sitecore modules/Shell/Lanvodex.Connector/icons/bulk_24.png",
            Translate.Text("Translate"),
            Translate.Text("Upload item for translation")));

        // Cancel appears only when the queue already holds entries for this item ID.
        if (upload.Any())
        {
          output.Write(CancelButtonTemplate.FormatWith(
            "/sitecore modules/Shell/Lanvodex.Connector/icons/undo.png",
            Translate.Text("Cancel"),
            Translate.Text("Cancel item translation")));
        }
      }

      // Swap convert item to souce language
      if (item.Language.Name != profile.SourceLanguage)
      {
        // Rows are computed against the profile's source-language version, whichever language
        // version the editor has open.
        item = item.Database.GetItem(item.ID, LanguageManager.GetLanguage(profile.SourceLanguage));
      }
      
      var locales = profile.Locales;
      var languagesUpload = new List<Language>();
      // Build localTable so we don't overflow the ribbon
      foreach (var locale in locales)
      {
        // Languages are paired as they arrive. With locales A, B and C, the loop renders a table
        // for A and B, clears the buffer, and the block after the loop renders C alone.
        var language = LanguageManager.GetLanguage(locale.Name, item.Database);
        languagesUpload.Add(language);

        if (languagesUpload.Count > 1)
        {
          RenderTwoLanguages(output, item, languagesUpload.ElementAt(0), languagesUpload.ElementAt(1));
          languagesUpload.Clear();
        }
      }

      if (languagesUpload.Any())
      {
        RenderTwoLanguages(output, item, languagesUpload.First(), null);
      }
    }

    /// <summary>
    /// Wraps one or two language rows in a floated table; a null bottom language gives a single-row
    /// table.
    /// </summary>
    private void RenderTwoLanguages(
      HtmlTextWriter output,
      Item item,
      Language topLanguage,
      Language bottomlanguage)
    {
      var locals = new StringBuilder();
      locals.Append("<div class=\"scRibbonToolbarSmallButtons\" style=\"padding-right: 5px;float:left;\">");
      locals.Append("<table border=0 cellspacing=0 cellpadding=0  style=\"padding-left: 5px;\">");
      this.RenderLanguage(item, topLanguage, locals);
      if (bottomlanguage != null)
      {
        this.RenderLanguage(item, bottomlanguage, locals);
      }

      locals.Append("</table>");
      locals.Append("</div>");

      output.Write(locals.ToString());
    }

    /// <summary>
    /// Builds one row from the queue entries that match the item, the profile's source language and
    /// this target language. The profile is fetched again, and without one the row is omitted.
    /// </summary>
    private void RenderLanguage(Item item, Language language, StringBuilder stringBuilder)
    {
      var connectorQueue = new TranslationQueue();
      var profileService = new ProfileService();
      var profile = profileService.GetProfile(item);

      if (profile == null)
      {
        return;
      }

      var uploadQualified = connectorQueue.GetAllItems(item.ID, profile.SourceLanguage, language.Name).ToList();

      stringBuilder.Append("<tr>");
      StatusRenderer.RenderTitle(language, stringBuilder, uploadQualified);
      StatusRenderer.RenderButton(language, stringBuilder, uploadQualified);
      StatusRenderer.RenderLockButton(language, stringBuilder, uploadQualified);
      StatusRenderer.RenderPreviewButton(language, stringBuilder, uploadQualified);
      StatusRenderer.RenderStatus(item, stringBuilder, uploadQualified, language.Name);
      stringBuilder.Append("</tr>");
    }
  }
}
