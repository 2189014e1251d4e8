/*
 * Unlocks the queue rows of the first selected item and writes an audit entry for each row. Rows
 * are matched on the target language from the language parameter and on the profile's source
 * language. Nothing happens without a selected item or a profile for it.
 */
using System.Linq;
using Sitecore.Data.Items;
using Sitecore.Shell.Framework.Commands;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Commands
{
  /// <summary>
  ///   Unlock Lanvodex translations
  /// </summary>
  public class Unlock : Command
  {
    private const string SelectedLanguageParameter = "language";

    /// <summary>
    ///   Executes the specified context.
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

      var translationQueue = new TranslationQueue();

      var translationProfile = new ProfileService().GetProfile(item);

      if (translationProfile == null)
      {
        return;
      }

      var queueItems = translationQueue.GetAllItems(item.ID, translationProfile.SourceLanguage, language).ToList();
      foreach (var queueItem in queueItems)
      {
        // Unlock also clears the flag on the in-memory row before the audit entry is written.
        translationQueue.Unlock(queueItem);

        //Log unlocking to Audit trail
        translationProfile.GetAuditTrail().LogUnlocking(item, queueItem, translationProfile);
      }

      // Reloads the item so the editor shows the new lock state.
      Sitecore.Context.ClientPage.SendMessage(this, "item:load(id=" + item.ID + ")");
    }
  }
}
