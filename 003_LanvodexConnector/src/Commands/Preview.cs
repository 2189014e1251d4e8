/*
 * Opens a side-by-side preview of the source item and its translation for the language in the
 * language parameter. It needs a profile for the item and a layout on it. It takes the newest
 * non-media queue row for that target language and resolves the translated item through
 * DownloadService. The preview page then opens in a new window with both item IDs and both
 * languages. Nothing opens when no queue row exists.
 */
namespace Lanvodex.Connector.Commands
{
  using System.Linq;

  using Model;
  using Sitecore.Shell.Framework.Commands;
  using Sitecore.StringExtensions;
  using Sitecore.Web.UI.Sheer;
  using Translation;
  using Translation.Profile;

  public class Preview : Command
  {
    private const string SelectedLanguageParameter = "language";

    /// <summary>
    /// Executes the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    public override void Execute(CommandContext context)
    {
      if (!context.Items.Any())
      {
        return;
      }

      var language = context.Parameters[SelectedLanguageParameter];
      var item = context.Items.First();

      var queue = new TranslationQueue();

      var profileService = new ProfileService();

      var profile = profileService.GetProfile(item);

      if (profile == null)
      {
        return;
      }


      if (item.Visualization.Layout == null)
      {
        SheerResponse.Alert("The item translation cannot be previewed because the item has no presentation assigned.");
        return;
      }


      var queueItems = queue.GetAllItems(item.ID, profile.SourceLanguage, language).ToList();
      if (queueItems.Any())
      {
        var lastItem = queueItems.OrderByDescending(x => x.Created).First(x => !x.MediaContent);
        var targetItem = new DownloadService("").GetTargetItem(lastItem, profile, true);
        // A target item without versions has no translated content to show yet.
        if (targetItem == null || targetItem.Versions.Count == 0)
        {
          SheerResponse.Alert("The item translation is not yet ready.");
          return;
        }

        SheerResponse.Eval(
          "window.open('/sitecore%20modules/shell/Lanvodex.Connector/PreviewTranslation.aspx?lid={0}&rid={1}&llang={2}&rlang={3}', '_blank')"
            .FormatWith(item.ID, targetItem.ID, profile.SourceLanguage, targetItem.Language.Name));
      }

    }
  }
}
