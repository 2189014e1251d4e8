/*
 * Cancels translation of the selected item in its current language once the user confirms. Execute
 * puts the selected items into the pipeline parameters and starts Confirm as a Sheer client
 * pipeline. Confirm first shows a yes/no prompt and then runs again on the postback. On yes, every
 * non-deleted queue row for the item and language is marked Deleted. Each distinct FileUri is then
 * logged to the audit trail and deleted remotely, and the item is reloaded.
 */
namespace Lanvodex.Connector.Commands
{
  using Lanvodex.Connector.Diagnostics;
  using System;
  using System.Collections.Specialized;
  using System.Linq;
  using Model;
  using Sitecore.Diagnostics;
  using Sitecore.Shell.Framework.Commands;
  using Sitecore.Web.UI.Sheer;
  using Translation.Profile;
  using Sitecore.Globalization;

  /// <summary>
  ///   Cancel command for Lanvodex translations
  /// </summary>
  public class Cancel : Command
  {
    /// <summary>
    ///   The items parameter name
    /// </summary>
    private const string ItemsParameterName = "items";

    /// <summary>
    ///   Executes the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    public override void Execute(CommandContext context)
    {
      Assert.ArgumentNotNull(context, "context");

      if (!context.Items.Any())
      {
        return;
      }

      var parameters = new NameValueCollection();
      parameters[ItemsParameterName] = this.SerializeItems(context.Items);

      Sitecore.Context.ClientPage.Start(this, "Confirm", parameters);
    }

    protected void Confirm(ClientPipelineArgs args)
    {
      if (args.IsPostBack && args.Result == "yes")
      {
        // Only the first selected item is processed, even when several were serialized.
        var item = this.DeserializeItems(args.Parameters[ItemsParameterName]).First();

        var translationProfile = new ProfileService().GetProfile(item);

        if (translationProfile == null)
        {
          return;
        }

        var translationQueue = new TranslationQueue();

        // The item's current language is passed as the source language of the queue rows.
        var queueItems = translationQueue.GetAllItems(item.ID, item.Language.Name).ToList();

        if (!queueItems.Any())
        {
          return;
        }

        LanvodexLogger.Log.Info(
                  string.Format("User requested to cancel {0} submissions. They will be marked as \"Deleted\"",
                                queueItems.Count));

        // Rows are marked Deleted before the remote calls, so they stay Deleted even if a remote
        // delete below fails.
        foreach (var queueItem in queueItems)
        {
          translationQueue.Delete(queueItem.Id);
        }

        //send delete message to lanvodex
        var groupedByKey = queueItems.GroupBy(x => x.FileUri);
        // Rows sharing a FileUri are one remote file, so it is deleted once and the audit entry
        // lists all their target languages. The first row of the group decides between the media
        // translator and the content translator.
        foreach (var group in groupedByKey)
        {
          //log to audit trail
          try
          {
            translationProfile.GetAuditTrail().LogCancel(item, group.First(), translationProfile, group.Select(x => x.TargetLanguage));

            (group.First().MediaContent ? translationProfile.GetMediaTranslator() : translationProfile.GetTranslator()).DeleteFile(group.Key);

            LanvodexLogger.Log.Info($"Deleted fileUri=\"{group.Key}\" from lanvodex");
          }
          catch (Exception ex)
          {
            // The failure is reported for this file only, and the loop goes on to the next
            // FileUri.
            LanvodexLogger.Log.Error($"Failed to delete fileUri=\"{group.Key}\" from lanvodex", ex);
            SheerResponse.Alert(Sitecore.Globalization.Translate.Text("Failed to delete file from Lanvodex, it may have been already deleted."));
          }
        }

        Sitecore.Context.ClientPage.SendMessage(this, "item:load(id=" + item.ID + ")");
      }
      else
      {
        SheerResponse.Confirm("Do you want to cancel translation for all languages and remove strings from lanvodex?");
        args.WaitForPostBack();
      }
    }
  }
}
