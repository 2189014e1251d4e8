/*
 * Request pipeline step that recognises internal render requests by an impersonation query
 * parameter equal to this process's token. For such requests it switches to the configured
 * impersonated user when that user exists. It then points the context and the site at the master
 * database with filtering disabled, so the item is rendered from master.
 */
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Pipelines.HttpRequest;
using Sitecore.Security.Accounts;
using Sitecore.SecurityModel;
using Sitecore.Sites;
using Lanvodex.Connector.Remote.Content;
using Lanvodex.Connector.Remote.Model;
using Lanvodex.Connector.Remote.Settings;
using System.Web;
using Lanvodex.Connector.Diagnostics;
using Sitecore;

namespace Lanvodex.Connector.Remote.Pipelines
{
	public class OnHttpRequestBegin
	{
		public void Process(HttpRequestArgs args)
		{
			var impersonationToken = HttpContext.Current.Request.QueryString[RemoteConstants.ImpersonationTokenQueryString];

			// The token is created once per process, so only URLs built by BuildContextUrl in the
			// same process match.
			if (string.IsNullOrEmpty(impersonationToken) || 
				!string.Equals(AccessTokenProvider.ImpersonationToken.ToString(), impersonationToken))
			{
				return;
			}

			var settings = new ModuleSettings();
			var userName = settings.ImpersonatedUser;

			if (!string.IsNullOrEmpty(userName))
			{
				if (User.Exists(userName))
				{
					HttpContext.Current.User = User.FromName(userName, true);
				}
				else
				{
					LanvodexLogger.Log.Warn(string.Format("Cannot find user {0} for impersonation", userName));
				}
			}

			var database = Database.GetDatabase("master");
			Context.Database = database;
			Context.Site.Database = database;
			Context.Site.DisableFiltering = true;
		}
	}
}
