/*
 * Fills the three filter lists of the translation audit page: profile names, supported locales and
 * audit event types. The options are appended as raw HTML option tags to Literal controls. Nothing
 * is filled unless the current user passes SecurityManager.AccessAllowed.
 */
using System;
using System.Linq;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Security;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector
{
  public partial class TranslationAudit : System.Web.UI.Page
  {
    protected void Page_Load(object sender, EventArgs e)
    {
      if (SecurityManager.AccessAllowed())
      {
        this.LoadFilters();
      }
    }

    private void LoadFilters()
    {
      var profileService = new ProfileService();
      var profiles = profileService.GetAllProfiles();
      foreach (var profile in profiles)
      {
        this.Profiles.Text += string.Format("<option value=\"{0}\">{1}</option>", profile.Name, profile.Name);
      }

      // A locale offered by several profiles would otherwise be listed more than once, so locales
      // are grouped by name and the first of each group is kept. Two profiles that both offer
      // de-DE give one option.
      var locales = new ProfileService().GetAllSupportedLocales().GroupBy(x => x.Name).Select(g => g.First());
      foreach (var locale in locales)
      {
        this.LanguageOptions.Text += string.Format("<option value=\"{0}\">{1}</option>", locale.Name, locale.DisplayName);
      }

      // Option values are the raw audit constants. Labels capitalize the first letter, and the two
      // profile events also turn underscores into spaces.
      this.EventTypes.Text += string.Format("<option value=\"{0}\">{1}</option>", ModuleConstants.Audit.Download, ModuleConstants.Audit.Download.CapitalizeFirstLetter());
      this.EventTypes.Text += string.Format("<option value=\"{0}\">{1}</option>", ModuleConstants.Audit.Upload, ModuleConstants.Audit.Upload.CapitalizeFirstLetter());
      this.EventTypes.Text += string.Format("<option value=\"{0}\">{1}</option>", ModuleConstants.Audit.Lock, ModuleConstants.Audit.Lock.CapitalizeFirstLetter());
      this.EventTypes.Text += string.Format("<option value=\"{0}\">{1}</option>", ModuleConstants.Audit.Unlock, ModuleConstants.Audit.Unlock.CapitalizeFirstLetter());
      this.EventTypes.Text += string.Format("<option value=\"{0}\">{1}</option>", ModuleConstants.Audit.Cancel, ModuleConstants.Audit.Cancel.CapitalizeFirstLetter());
      this.EventTypes.Text += string.Format("<option value=\"{0}\">{1}</option>", ModuleConstants.Audit.ProfileUpdated, ModuleConstants.Audit.ProfileUpdated.CapitalizeFirstLetter().ReplaceUnderscoreWithSpace());
      this.EventTypes.Text += string.Format("<option value=\"{0}\">{1}</option>", ModuleConstants.Audit.ProfileDeleted, ModuleConstants.Audit.ProfileDeleted.CapitalizeFirstLetter().ReplaceUnderscoreWithSpace());
    }
  }
}
