/*
 * Turns a translation file URI into what the remote service asks for: the item's public URL, its
 * rendered HTML, or a downloaded resource. File URIs are looked up in the translation queue, and
 * only the first matching entry is used. Its item is read from the master database with security
 * disabled. HTML is not rendered in-process. Instead, ProcessItem builds a URL on the configured
 * server carrying the item id, language, version and the process impersonation token, and fetches
 * it over HTTP. OnHttpRequestBegin recognises that token and serves the request from master. An
 * item without layout is replaced by a context item found through the GetItemForContext pipeline.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Links;
using Sitecore.Pipelines;
using Sitecore.SecurityModel;
using Sitecore.Sites;
using Sitecore.StringExtensions;
using Lanvodex.Cms.Sdk.Model;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Remote.Model;
using Lanvodex.Connector.Remote.Pipelines.GetItemForContext;
using Lanvodex.Connector.Remote.Settings;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Profile;
using System;
using System.Text;
using System.Web;
using Lanvodex.Connector.Diagnostics;

namespace Lanvodex.Connector.Remote.Content
{
	public class ContentProvider
	{
		private const string GetItemForContextPipeline = "GetItemForContext";

		/// <summary>
		/// Returns an empty string rather than throwing when there is no queue entry or no item.
		/// The URL is generated under the configured context site, so that site's link settings
		/// apply; the item is loaded without an explicit language, unlike in GetItemContent.
		/// </summary>
		public string GetPublicUrl(string fileUri)
		{
			var queueService = new TranslationQueue();
			var entries = queueService.GetAllItems(fileUri).ToList();
			if (!entries.Any())
			{
				return string.Empty;
			}

            var master = Database.GetDatabase("master");
            Item sourceItem;
            // Security is disabled so the lookup does not depend on the rights of the current
            // context user.
            using (new SecurityDisabler())
            {
                sourceItem = master.GetItem(entries.First().ItemId);
            }

			if (sourceItem == null)
			{
				return string.Empty;
			}

			var settings = new ModuleSettings();
			using (new SiteContextSwitcher(Factory.GetSite(settings.ContextSite)))
			{
				var urlOptions = LinkManager.GetDefaultUrlOptions();

				return LinkManager.GetItemUrl(sourceItem, urlOptions);
			}
		}

		/// <summary>
		/// Checks the queue entry, source language, item and profile in that order and throws with
		/// the file URI at the first one missing. The profile is taken from the original item,
		/// before any context-item swap.
		/// </summary>
		public void GetItemContent(string fileUri, HtmlUpload html)
		{
			if (string.IsNullOrEmpty(fileUri))
			{
				throw new Exception("Cannot process empty fileUri");
			}

			var queueService = new TranslationQueue();
			var entries = queueService.GetAllItems(fileUri).ToList();
			if (!entries.Any())
			{
				throw new Exception("Cannot find matched entry by fileUri: {0}".FormatWith(fileUri));
			}

			Language sourceLanguage;
			Language.TryParse(entries.First().SourceLanguage, out sourceLanguage);
			if (sourceLanguage == null)
			{
				throw new Exception("Cannot find source language for fileUri: {0}".FormatWith(fileUri));
			}

            var master = Database.GetDatabase("master");
            Item sourceItem;
            using (new SecurityDisabler())
            {
                sourceItem = master.GetItem(entries.First().ItemId, sourceLanguage);
            }
			if (sourceItem == null)
			{
				throw new Exception("Cannot find  related item for fileUri: {0}".FormatWith(fileUri));
			}

			var profileService = new ProfileService();
			var profile = profileService.GetProfile(sourceItem);
			if (profile == null)
			{
				throw new Exception("Cannot find item profile for fileUri: {0}".FormatWith(fileUri));
			}

			// An item without presentation details has no page of its own, so the pipeline picks
			// another item to render. From here on, that item's id and version are used.
			if (!sourceItem.HasPresentationDetails())
			{
				var getItemForContextArgs = new GetItemForContextArgs(sourceItem);
				CorePipeline.Run(GetItemForContextPipeline, getItemForContextArgs);
				if (getItemForContextArgs.ContextItem == null)
				{
					throw new Exception("Item does not have layout details: {0}".FormatWith(fileUri));
				}

				sourceItem = getItemForContextArgs.ContextItem;
			}

			this.ProcessItem(sourceItem, profile, html);
		}

		/// <summary>
		/// Accepts an absolute URL or a server-relative path. A string that does not parse as
		/// absolute, or any string starting with a slash, is appended to the configured server URL,
		/// because ResourceFormat simply concatenates the two. The result must match the server's
		/// scheme, host and port (ignoring case) and use HTTP or HTTPS; otherwise it throws before
		/// anything is downloaded.
		/// </summary>
		public void GetResource(string resourceUrl, ResourceUpload resourceUpload)
		{
			Uri url;
            var settings = new ModuleSettings();
			if (!Uri.TryCreate(Uri.UnescapeDataString(resourceUrl), UriKind.Absolute, out url) || resourceUrl.StartsWith("/"))
			{
				url = new Uri(string.Format(RemoteConstants.ResourceFormat, settings.ServerUrl, Uri.UnescapeDataString(resourceUrl)));
			}

			Uri serverUri;
			if (!Uri.TryCreate(settings.ServerUrl, UriKind.Absolute, out serverUri) ||
				Uri.Compare(url, serverUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
			{
				throw new Exception("Resource is not located on the configured server: {0}".FormatWith(resourceUrl));
			}

			if (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps)
			{
				throw new Exception("Unsupported resource scheme: {0}".FormatWith(url.Scheme));
			}
		    this.ProcessResource(url.ToString(), resourceUpload);
		}

		/// <summary>
		/// Starts from the server URL, keeping any query it already has, and sets the item,
		/// language, version and impersonation-token parameters. A custom parameter is added only
		/// when its name is not already present, so it can override neither the reserved parameters
		/// nor any parameter already in the server URL. sc_site is taken from contextSite only if
		/// it is still absent, which lets the custom query string choose the site. For example, a
		/// custom string of sc_lang=fr&amp;x=1 logs a warning for sc_lang and adds only x=1.
		/// </summary>
		public virtual Uri BuildContextUrl(string serverUrl, string itemId, string sourceLanguage, string itemVersion, string contextSite, string impersonationToken, string customQueryString)
		{
			var uriBuilder = new UriBuilder(serverUrl);
			var queryParameters = HttpUtility.ParseQueryString(uriBuilder.Query);

			queryParameters["sc_itemid"] = itemId;
			queryParameters["sc_lang"] = sourceLanguage;
			queryParameters["sc_version"] = itemVersion;
			queryParameters[RemoteConstants.ImpersonationTokenQueryString] = impersonationToken;

			// apply custom query string
			if (!string.IsNullOrEmpty(customQueryString))
			{
                LanvodexLogger.Log.Debug($"Remote: applying custom query string: {customQueryString}");

			    var customParams = HttpUtility.ParseQueryString(customQueryString);
				// A value written without a name comes back with a null key and is dropped by the
				// check below.
				foreach(string param in customParams)
				{
					if (!string.IsNullOrEmpty(param))
					{
						// alert if trying to override a reserved param and skip it
						if (queryParameters[param] != null)
						{
                            LanvodexLogger.Log.Warn($"Remote: custom query string attempts to override reserved parameter '{param}' - skipping");
							continue;
						}

						queryParameters[param] = customParams[param];
					}
				}
			}

			if (!string.IsNullOrEmpty(contextSite) && queryParameters["sc_site"] == null)
			{
				queryParameters["sc_site"] = contextSite;
			}

			uriBuilder.Query = queryParameters.ToString();

			return uriBuilder.Uri;
		}

		/// <summary>
		/// Fetches the rendered page for the item in the profile's source language and stores the
		/// whole body, read as UTF-8, in html.body. A non-success status surfaces as a WebException
		/// from GetResponse, which is logged and rethrown so the command handler can send an error
		/// reply.
		/// </summary>
		public virtual void ProcessItem(Item item, TranslationProfile profile, HtmlUpload html)
		{
            var settings = new ModuleSettings();
			var uri = this.BuildContextUrl(settings.ServerUrl, item.ID.ToString(), profile.SourceLanguage, item.Version.Number.ToString(), settings.ContextSite, AccessTokenProvider.ImpersonationToken.ToString(), settings.CustomQueryString);

			var request = HttpWebRequest.Create(uri);
		    
			// do header parsing workaround
			ToggleAllowUnsafeHeaderParsing(true);

			try
            {
				// The token is replaced with asterisks before the URL is logged, so it does not
				// appear in the log.
				var loggedUri = uri.ToString().Replace(AccessTokenProvider.ImpersonationToken.ToString(), "***");
				LanvodexLogger.Log.Info($"Remote: requesting {loggedUri} for GetHtml command");
                LanvodexLogger.Log.Debug($"Remote: HTML request HTTP headers: \r\n{request.Headers}");

                if (settings.DisableSslValidation)
				{
					var httpRequest = request as HttpWebRequest;
					if (httpRequest != null)
					{
						httpRequest.ServerCertificateValidationCallback = delegate { return true; };
					}
				}
				var response = (HttpWebResponse)request.GetResponse();
				using (var responseStream = response.GetResponseStream())
				{
					var reader = new StreamReader(responseStream, Encoding.UTF8);
					html.body = reader.ReadToEnd();

                    LanvodexLogger.Log.Debug($"Remote: HTML response headers: \r\n{response.Headers}");
                    // Only the first 400 characters of the body are logged, or fewer when the body
                    // is shorter.
                    LanvodexLogger.Log.Debug($"Remote: HTML response body: \r\n{html.body.Substring(0, Math.Min(400, html.body.Length))}");
                }
            }
			catch (WebException ex)
			{
                LanvodexLogger.Log.Error(ex.Message);
				throw;
			}
		}

	    /// <summary>
        /// Enables or disables usage of the AllowUnsafeHeaderParsing flag of the 
        /// internal <code>System.Net.Configuration.SettingsSection</code>.
        /// >>> see http://stackoverflow.com/questions/14993284/what-does-system-net-configuration-settingssectioninternal-mean
        /// </summary>
        public static bool ToggleAllowUnsafeHeaderParsing(bool enable)
        {
            // Reaches the framework's internal settings object through reflection. It returns
            // false without changing anything if the type, the static Section property or the
            // private field cannot be found, and true once the field is set.
            Assembly assembly = Assembly.GetAssembly(typeof(SettingsSection));
            if (assembly != null)
            {
                Type settingsSectionType = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (settingsSectionType != null)
                {
                    object instance = settingsSectionType.InvokeMember("Section",
                        BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
                    if (instance != null)
                    {
                        FieldInfo field = settingsSectionType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (field != null)
                        {
                            field.SetValue(instance, enable);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Downloads the whole resource into memory and hands the buffer and the response headers
        /// to resourceUpload. The buffer's position is left at its end after the copy.
        /// </summary>
        public virtual void ProcessResource(string uri, ResourceUpload resourceUpload)
        {
            var bytes = new MemoryStream();

            try
            {
                using (var webClient = new WebClient())
                {
                    using (var byteStream = new MemoryStream(webClient.DownloadData(uri)))
                    {
                        LanvodexLogger.Log.Debug($"Remote: Resource request headers: \r\n{webClient.Headers}");

                        byteStream.CopyTo(bytes);
                        resourceUpload.file = bytes;
                        resourceUpload.headers = webClient.ResponseHeaders;

                        LanvodexLogger.Log.Debug($"Remote: Resource response headers: \r\n{webClient.ResponseHeaders}");
                    }
                }
            }
            catch (WebException ex)
            {
                LanvodexLogger.Log.Error(ex.Message);
                throw;
            }
        }
	}
}
