/*
 * Resolves module settings, mostly from two sources: a non-empty configuration setting wins, and
 * otherwise a field on the settings item in master is used. The item is loaded once per instance
 * with security disabled, so each new ModuleSettings reads it again. When the item is missing, the
 * item-backed properties return false or an empty string. ApiUrl, TokenTimeout,
 * DumpGetHtmlResponses and CustomQueryString come from configuration only.
 */
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.SecurityModel;
using Sitecore.Data;
using Sitecore.Diagnostics;
using Lanvodex.Connector.Remote.Model;

namespace Lanvodex.Connector.Remote.Settings
{
    public class ModuleSettings
	{
		private readonly Item settingsItem;

		public ModuleSettings()
		{
			var settingsDatabase = Factory.GetDatabase("master");
			using (new SecurityDisabler())
			{
				this.settingsItem = settingsDatabase.GetItem(RemoteConstants.ContextItemID);
			}
		}

		public virtual string ApiUrl
		{
			get
			{
				return Sitecore.Configuration.Settings.GetSetting("Lanvodex.Connector.Remote.ApiUrl", "https://cms.lanvodex.com");
			}
		}

		public virtual int TokenTimeout
		{
			get
			{
				// Defaults to 30 when the setting is absent or not an integer.
				return Sitecore.Configuration.Settings.GetIntSetting("Lanvodex.Connector.Remote.TokenTimeout", 30);
			}
		}

		public virtual bool DumpGetHtmlResponses
		{
			get
			{
				return Sitecore.Configuration.Settings.GetBoolSetting("Lanvodex.Connector.Remote.DumpGetHtmlResponses", false);
			}
		}

		public virtual bool Enabled
		{
			get
			{
				// A value that is present but not boolean yields false here, without falling back
				// to the item.
				if (!string.IsNullOrEmpty(Sitecore.Configuration.Settings.GetSetting("Lanvodex.Context.Enabled")))
				{
					return Sitecore.Configuration.Settings.GetBoolSetting("Lanvodex.Context.Enabled", false);
				}

				if (this.settingsItem == null)
				{
					return false;
				}

				// An empty or unrecognised field value gives false.
				return Sitecore.MainUtil.GetBool(this.settingsItem["Enabled"], false);
			}
		}

		public virtual string ServerUrl
		{
			get
			{
				if (!string.IsNullOrEmpty(Sitecore.Configuration.Settings.GetSetting("Lanvodex.Context.ServerUrl")))
				{
					return Sitecore.Configuration.Settings.GetSetting("Lanvodex.Context.ServerUrl");
				}

				if (this.settingsItem == null)
				{
					return string.Empty;
				}

				// Serves as the base for render URLs and relative resource paths; if it does not
				// parse as an absolute URL, GetResource throws for every resource.
				return this.settingsItem["Server Url"];
			}
		}

		public virtual string ContextSite
		{
			get
			{
				if (!string.IsNullOrEmpty(Sitecore.Configuration.Settings.GetSetting("Lanvodex.Context.Site")))
				{
					return Sitecore.Configuration.Settings.GetSetting("Lanvodex.Context.Site");
				}

				if (this.settingsItem == null)
				{
					return string.Empty;
				}

				return this.settingsItem["Context Site"];
			}
		}

		public virtual string ImpersonatedUser
		{
			get
			{
				if (!string.IsNullOrEmpty(Sitecore.Configuration.Settings.GetSetting("Lanvodex.Context.ImpersonatedUser")))
				{
					return Sitecore.Configuration.Settings.GetSetting("Lanvodex.Context.ImpersonatedUser");
				}

				if (this.settingsItem == null)
				{
					return string.Empty;
				}

				return this.settingsItem["Impersonated User"];
			}
		}

		public virtual string CustomQueryString
		{
			get
			{
				// Defaults to an empty string, which BuildContextUrl treats as having no custom
				// parameters.
				return Sitecore.Configuration.Settings.GetSetting("Lanvodex.Context.CustomQueryString", string.Empty);
			}
		}

		public virtual bool DisableSslValidation
		{
			get
			{
				if (!string.IsNullOrEmpty(Sitecore.Configuration.Settings.GetSetting("Lanvodex.Context.DisableSslValidation")))
				{
					return Sitecore.Configuration.Settings.GetBoolSetting("Lanvodex.Context.DisableSslValidation", false);
				}

				if (this.settingsItem == null)
				{
					return false;
				}

				return Sitecore.MainUtil.GetBool(this.settingsItem["Disable SSL certificate validation"], false);
			}
		}
	}
}
