/*
 * Adds a "Translation Status" warning in the content editor for master-database items that have a
 * translation profile and at least one queued translation. It always reports on the item's
 * source-language version. It builds an HTML table with one row per profile locale and adds a
 * script that fills each completion cell asynchronously from a status handler. Any exception is
 * logged, so the editor itself does not fail.
 */
using System;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Pipelines.GetContentEditorWarnings;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Translation.Renderers;
using Sitecore.Data.Managers;
using Sitecore.Diagnostics;
using Lanvodex.Connector.Translation.Profile;
using Lanvodex.Connector.Model;
using System.Linq;

namespace Lanvodex.Connector.Translation.Pipelines.GetContentEditorWarnings
{
    public class TranslationStatus
    {
        /// <summary>
        /// Pipeline entry point. GetMessage repeats the profile lookup on the source-language item.
        /// </summary>
        public void Process(GetContentEditorWarningsArgs args)
        {
            try
            {
                Assert.IsNotNull(args, "args");

                Item item = args.Item;

                // Do not render warnings for items outside the master database.
                if ( item.Database.Name != "master")
                    return;

                TranslationProfile profile = new ProfileService().GetProfile(item);

                if (profile == null)
                    return;

                // Check if current language is source. If not - get source language version.
                if (item.Language.Name != profile.SourceLanguage)
                    item = item.Database.GetItem(item.ID, LanguageManager.GetLanguage(profile.SourceLanguage));

                string message = GetMessage(item);

                // An empty message means no locale had queued items, so no warning is added.
                if (String.IsNullOrEmpty(message) == false)
                    AddWarning(message, item, args);
            }
            catch (Exception ex)
            {
                LanvodexLogger.Log.Error("Failed to render TranslationStatus ContentEditorWarnings", ex);
            }
        }

        protected string GetMessage(Item item)
        {
            var message = Translate.Text("This item was sent to translation in the following languages: <br /><br />");

            TranslationProfile profile = new ProfileService().GetProfile(item);

            if (profile == null)
                return String.Empty;

            // Sorting by display name keeps the rows in a stable alphabetical order.
            var locales = profile.Locales.OrderBy(x => x.DisplayName);
            var queue = new TranslationQueue();
            var anyTranslation = false;
            var status = new System.Text.StringBuilder();

            status.Append("<table border=0 cellspacing=0 cellpadding=0  style=\"padding-left: 5px;\">");
            foreach (var locale in locales)
            {
                var language = LanguageManager.GetLanguage(locale.Name, item.Database);
                // Gets the queue entries for this item from the source language into one locale. A
                // single non-empty result anywhere is enough to show the warning.
                var items = queue.GetAllItems(item.ID, profile.SourceLanguage, language.Name).ToList();

                if (items.Any())
                    anyTranslation = true;

                status.Append("<tr>");
                // Every locale gets a row, even one with no queued items; the renderers decide
                // what each cell shows.
                StatusRenderer.RenderTitle(language, status, items);
                StatusRenderer.RenderStatus(item, status, items, language.Name);
                status.Append("</tr>");
            }
            status.Append("</table><br/>");

            // Uses Prototype.js to find each completion cell, skip cells that were rendered empty,
            // and ask Status.ashx for the percent complete. The random salt makes every URL
            // unique, so the browser does not reuse a cached answer.
            status.Append(StatusRenderer.AjaxUpdateScript);

            message += status.ToString();

            // The table is always built in full, but it is only returned when some locale had
            // queued items.
            return anyTranslation ? message : String.Empty;
        }

        protected void AddWarning(string message, Item item, GetContentEditorWarningsArgs args)
        {
            GetContentEditorWarningsArgs.ContentEditorWarning contentEditorWarning = args.Add();
            contentEditorWarning.Title = Translate.Text("Translation Status");
            // The text is the raw HTML built by GetMessage.
            contentEditorWarning.Text = message;
            contentEditorWarning.Icon = "people/16x16/pencil.png";
        }
    }
}
