/*
 * Checks connectivity for translation profiles and reports the outcome in an alert. With exactly
 * one selected item, it tests every profile, or only the profile whose name matches the item when
 * the item is itself a profile item. Each tested profile must have target locales, every locale
 * must appear in the remote project's target locales, and listing files must succeed. The first
 * failing check ends the run with its own message, and exceptions are mapped to a message by their
 * source and text.
 */
using System;
using System.Linq;
using System.Text;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;
using Lanvodex.Api.File;
using Lanvodex.Api.Project;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Commands
{
    public class Test : Command
    {

        public override void Execute(CommandContext context)
        {
            Assert.ArgumentNotNull(context, "context");
            if (context.Items == null || context.Items.Length != 1)
                return;

            try
            {

                var item = context.Items.First();
                var queue = new TranslationQueue();
                queue.GetAllItems();
                var sb = new StringBuilder();

                var profileService = new ProfileService();
                foreach (TranslationProfile profile in profileService.GetAllProfiles())
                {
                    // When the selected item is not a profile, the first clause is true for every
                    // profile, so all are tested; on a profile item only the one with the same
                    // name passes.
                    if (item.TemplateID != ModuleConstants.ProfileTemplateId || item.Name == profile.Name)
                    {
                        var service = profile.GetTranslator();

                        if (!profile.Locales.ToList().Any())
                        {
                            SheerResponse.Alert(Sitecore.Globalization.Translate.Text($"Connection test failed: Target Languages not defined for profile \"{profile.Name}\""));
                            return;
                        }

                        var projectClient = new ProjectApiClient(profile.GetAuthClient(), profile.ProjectId);
                        var projectInfo = projectClient.GetProjectData();

                        foreach (var locale in profile.Locales)
                        {
                            // A locale fails when no project target locale has an equal ID, so a
                            // profile locale missing from the project's list stops the test before
                            // any later profile is checked.
                            if (projectInfo.targetLocales.All(x => x.localeId != locale.LanvodexLocale))
                            {
                                SheerResponse.Alert(Sitecore.Globalization.Translate.Text($"Connection test failed: Target locale \"{locale.LanvodexLocale}\" for profile \"{profile.Name}\" is not supported by Lanvodex project."));
                                return;
                            }
                        }

                        service.GetFilesList();   //trying to list files, just to test connection status.
                        
                        sb.AppendLine($"{profile.Name}({profile.ProjectId})");
                    }
                }

                SheerResponse.Alert(Sitecore.Globalization.Translate.Text("Connection test succeed. Checked profiles:")+Environment.NewLine+sb);
            }
            catch (Exception ex)
            {
                LanvodexLogger.Log.Error("Lanvodex connection test failed", ex);
                string alertMessage;
                // Only exceptions whose Source is the API assembly get credential-related
                // messages: an Unauthorized message points at the user identifier and secret, and
                // any other API error at a project and credential mismatch.
                if (ex.Source == "Lanvodex.Api" && ex.Message.Contains("Unauthorized"))
                    alertMessage = "Couldn't authenticate user. Please check your User Identifier and Token Secret.";
                else if (ex.Source == "Lanvodex.Api")
                    alertMessage = Sitecore.Globalization.Translate.Text("User credentials don't match Project, change your Project ID or credentials.");
                else
                    alertMessage = Sitecore.Globalization.Translate.Text("Connection test failed. See log for more details.");

                SheerResponse.Alert(alertMessage);
            }
        }
    }
}
