/*
 * Shows a pencil icon in the content editor gutter for items that have any translation queue
 * entry. The tooltip lists each queued translation as "language status (percent%)". Items never
 * queued get no icon, and items without a profile get an empty descriptor.
 */
using System.Linq;
using System.Text;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Shell.Applications.ContentEditor.Gutters;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Profile;
using Sitecore.Data.Managers;

namespace Lanvodex.Connector.Translation.Gutters
{
    public class StatusGutter : GutterRenderer
    {
        protected override GutterIconDescriptor GetIconDescriptor(Item item)
        {
            Assert.ArgumentNotNull(item, "item");

            // Checked first, so items that were never queued skip the profile lookup.
            if (ItemIsValid(item) == false)
                return null;

            return GetGutterDescriptor(item);
        }

        private GutterIconDescriptor GetGutterDescriptor(Item item)
        {
            var descriptor = new GutterIconDescriptor();

            var profile = new ProfileService().GetProfile(item);

            if (profile == null)
                return descriptor;

            // If source language does not match item language, get item in a source language
            if (item.Language.Name != profile.SourceLanguage)
            {
                // Switches to the source-language version, so the queue query below uses the
                // profile's source language.
                item = item.Database.GetItem(item.ID, LanguageManager.GetLanguage(profile.SourceLanguage));
            }

            // Checks every language defined in master, not only the profile's locales.
            var languages = LanguageManager.GetLanguages(Factory.GetDatabase("master"));
            var queue = new TranslationQueue();
            var message = new StringBuilder();

            foreach (var language in languages)
            {
                var items = queue.GetAllItems(item.ID, item.Language.Name, language.Name).ToList();
                foreach (var queuedItem in items)
                {
                    message.AppendLine(string.Format("{0} {1} ({2}%)", language.Name, queuedItem.Status, queuedItem.PercentComplete));
                }
            }

            descriptor.Icon = "people/16x16/pencil.png";
            descriptor.Tooltip = message.ToString();

            return descriptor;
        }


        private bool ItemIsValid(Item item)
        {
            var queue = new TranslationQueue();
            // Queries by item ID only, so entries for any language pair count.
            var items = queue.GetAllItems(item.ID);

            return items.Any();
        }
    }
}
