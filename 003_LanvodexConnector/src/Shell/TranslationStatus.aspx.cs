/*
 * Fills two dropdown option lists for the translation status page: one with the locales supported
 * by all profiles, one with the queue's submitters. Both are filled only when SecurityManager
 * grants access; otherwise the literals keep their declared content.
 */
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Security;
using Lanvodex.Connector.Translation.Profile;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Lanvodex.Connector.Shell
{
    public partial class TranslationStatus : Page
    {
        protected Literal LanguageOptions;
        protected Literal Submitters;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SecurityManager.AccessAllowed())
            {
                LoadLanguages();
            }
        }

        private void LoadLanguages()
        {
            // Locales are grouped by Name and only the first of each group is kept. A locale
            // shared by several profiles therefore appears once, with the display name of its
            // first entry.
            foreach (var locale in new ProfileService().GetAllSupportedLocales()
                .GroupBy(x => x.Name)
                .Select(g=> g.First()))
            {
                LanguageOptions.Text += $"<option value=\"{locale.Name}\">{locale.DisplayName}</option>";
            }

            var queue = new TranslationQueue();
            var submitters = queue.GetAllSubmitters();

            foreach (var name in submitters)
            {
                // Each submitter name serves as both the option value and its visible text.
                Submitters.Text += $"<option value=\"{name}\">{name}</option>";
            }
        }
    }
}
