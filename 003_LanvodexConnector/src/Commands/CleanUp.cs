/*
 * Removes all translation data. Every queue row is hard-deleted first, then every file listed by
 * each profile's translator is deleted remotely. Any exception stops the remaining work, is logged
 * and is shown to the user in an alert.
 */
namespace Lanvodex.Connector.Commands
{
  using System;
  using Sitecore.Diagnostics;
  using Sitecore.Globalization;
  using Sitecore.Shell.Framework.Commands;
  using Sitecore.Web.UI.Sheer;

  using Lanvodex.Connector.Diagnostics;
  using Lanvodex.Connector.Model;
  using Lanvodex.Connector.Translation.Profile;

  /// <summary>
  ///   Cleanup command for Lanvodex translations
  /// </summary>
  public class CleanUp : Command
  {
    /// <summary>
    ///   Executes the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    public override void Execute(CommandContext context)
    {
      Assert.ArgumentNotNull(context, "context");

      try
      {
        var queue = new TranslationQueue();
        // Queue rows are removed before any remote call and are not restored if a later remote
        // delete fails.
        queue.DeleteAllItems();

        var profileService = new ProfileService();

        var profiles = profileService.GetAllProfiles();

        foreach (var profile in profiles)
        {
          var translator = profile.GetTranslator();
          var remoteFiles = translator.GetFilesList();

          foreach (var file in remoteFiles)
          {
            translator.DeleteFile(file.fileUri);
          }

          translator = profile.GetTranslator();
        }

        // Reached only after every profile has been processed without an exception.
        SheerResponse.Alert(Sitecore.Globalization.Translate.Text("All translation data removed."));
      }
      catch (Exception ex)
      {
        LanvodexLogger.Log.Error("Lanvodex data cleanup failed", ex);
        SheerResponse.Alert(Sitecore.Globalization.Translate.Text("Lanvodex data cleanup failed. See log for more details."));
      }
    }
  }
}
