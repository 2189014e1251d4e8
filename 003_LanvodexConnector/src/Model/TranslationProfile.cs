/*
 * Builds one translation profile from one of two sources: a Sitecore profile item with child
 * locale rows, or a ProfileConfig. The profile then turns into API clients and into locale and
 * path mappings. Each constructor calls an InitializeProfile overload. That overload copies the
 * connection settings, builds the callback URL and resolves item references (source path, file
 * formats, workflow states, translatable fields) against a database. The populated profile then
 * feeds the factory methods. These share one authentication lookup and the static client identity,
 * while the locale helpers translate between Sitecore language names and Lanvodex locale codes
 * through Locales.
 */
namespace Lanvodex.Connector.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Extensions;
    using Lanvodex.Api;
    using Lanvodex.Api.Authentication;
    using Lanvodex.Api.Batch;
    using Lanvodex.Api.File;
    using Lanvodex.Api.Job;
    using Lanvodex.Api.Project;
    using Lanvodex.Connector.Configuration;
    using Translation;
    using Callback;

    using Sitecore;
    using Sitecore.Data.Items;
    using Sitecore.Globalization;
    using Sitecore.Data;
    using Sitecore.SecurityModel;
    using Sitecore.Data.Fields;
    using Sitecore.Data.Managers;
    using Lanvodex.Api.Model;
    using System.Reflection;
    using Translation.Authentication;
    public class TranslationProfile
    {
        /// <summary>
        /// Computed once per type load from three versions: the connector assembly, the assembly
        /// that defines Item, and the CLR. It is attached to every client that the factory methods
        /// below return.
        /// </summary>
        private static readonly ClientUid clientId = new ClientUid { client = "sitecore-connector", version = string.Format("{0} Sitecore/{1} (.NET CLR {2})", Assembly.GetExecutingAssembly().GetName().Version, typeof(Item).Assembly.GetName().Version, Environment.Version) };

        /// <summary>
        /// Assigned to SourcePath when the configured source item doesn't resolve.
        /// </summary>
        private const string NonExistingPath = "/nonexistingpath";
        /// <summary>
        /// The three placeholders are filled with the callback domain (trailing slashes removed),
        /// the token parameter name and a token from TokenService.
        /// </summary>
        private const string CallbackUrlTemplate = "{0}/sitecore modules/shell/Lanvodex.Connector/CallbackHandler.aspx?{1}={2}";
        /// <summary>
        /// Filled from the child locale rows or from the config. SupportsLocale,
        /// EnsureLocaleIsSupported and both locale lookups enumerate it, so it must be set before
        /// they run. The parameterless constructor leaves it unset.
        /// </summary>
        public IEnumerable<Locale> Locales;

        public string Name { get; set; }

        public string BucketName { get; set; }

        public string ApiUrl { get; set; }

        public string UserIdentifier { get; set; }

        public string TokenSecret { get; set; }

        public bool AuthorizeContent { get; set; }

        public string ProjectId { get; set; }

        public string CallbackUrl { get; set; }

        public string RetrievalType { get; set; }

        public string SourceLanguage { get; set; }

        public string SourcePath { get; set; }

        public string MediaProjectId { get; set; }
        
        /// <summary>
        /// Holds lower-cased field names, each prefixed by a pipe. For example, the fields Title
        /// and Body give "|title|body". It is empty when no fields are configured.
        /// </summary>
        public string TranslatableFields { get; set; }

        public string[] SupportedFileFormats { get; set; }

        public Item[] TargetWorkflowStates { get; set; }

        [Obsolete("We must get rid it from code because we had bugs with DB when it was not defined explicitly")]
        public TranslationProfile(Item item)
        {
            InitializeProfile(item, item.Database);
        }

        public TranslationProfile(Item item, Database database)
        {
            InitializeProfile(item, database);
        }

        /// <summary>
        /// Always resolves against the master database, while the other two constructors use the
        /// item's database or the one passed in.
        /// </summary>
        public TranslationProfile(ProfileConfig config)
        {
            InitializeProfile(config, Database.GetDatabase("master"));
        }

        /// <summary>
        /// Reads plain settings by field name and falls back to DefaultRetrievalType when the
        /// retrieval type is blank. If the multilist settings are absent, SupportedFileFormats and
        /// TargetWorkflowStates stay null.
        /// </summary>
        private void InitializeProfile(Item item, Database database)
        {
            Name = item.Name;
            ApiUrl = item[ModuleConstants.ApiUrlSetting];
            UserIdentifier = item[ModuleConstants.UserIdentifierSetting];
            TokenSecret = item[ModuleConstants.TokenSecretSetting];
            AuthorizeContent = MainUtil.GetBool(item[ModuleConstants.AuthorizeContent], false);
            ProjectId = item[ModuleConstants.ProjectIdSetting];
            CallbackUrl = BuildCallbackUrl(item, database);
            BucketName = new BucketService().GetBucketName(database);
            RetrievalType = item[ModuleConstants.RetrievalTypeSetting];
            if (string.IsNullOrEmpty(RetrievalType))
            {
                RetrievalType = ModuleConstants.DefaultRetrievalType;
            }
            MediaProjectId = item[ModuleConstants.MediaProjectIdSetting];
            InitializeSiteSettings(item, database);
            InitializeFileFormats(item);
            InitializeTargetWorkflowStates(item);
            InitializeTranslatableFields(item);
        }

        /// <summary>
        /// Unlike the item overload, this one copies SourceLanguage as given instead of resolving
        /// it from an item. It also takes the locales straight from the config without removing the
        /// source language.
        /// </summary>
        private void InitializeProfile(ProfileConfig config, Database database)
        {
            Name = config.Name;
            ApiUrl = config.ApiUrl;
            UserIdentifier = config.UserIdentifier;
            TokenSecret = config.TokenSecret;
            AuthorizeContent = config.AuthorizeJob;
            ProjectId = config.ProjectId;
            CallbackUrl = BuildCallbackUrl(config, database);
            BucketName = new BucketService().GetBucketName(database);
            RetrievalType = config.RetrievalType;
            if (string.IsNullOrEmpty(RetrievalType))
            {
                RetrievalType = ModuleConstants.DefaultRetrievalType;
            }
            MediaProjectId = config.MediaProjectId;
          
            Locales = config.Locales.Locales;

            var source = database.GetItem(config.SourcePath);

            SourcePath = source == null ? NonExistingPath : source.Paths.FullPath;
            SourceLanguage = config.SourceLanguage;

            InitializeFileFormats(config.SupportedFileFormats, database);
            InitializeTargetWorkflowStates(config.TargetWorkflowStates, database);
            // The translatable field type ids are resolved in the core database, not in the
            // database passed in.
            InitializeTranslatableFields(config.TranslatableFieldTypes, Database.GetDatabase("core"));

        }

        /// <summary>
        /// Returns empty when the callback setting is blank, so the clients are built with an empty
        /// callback URL. A domain ending in "/" has that slash trimmed, so the template's own slash
        /// isn't doubled.
        /// </summary>
        private static string BuildCallbackUrl(Item item, Database database)
        {
            if (string.IsNullOrEmpty(item[ModuleConstants.CallbackUrlSetting]))
            {
                return string.Empty;
            }

            var tokenService = new TokenService();
            return string.Format(CallbackUrlTemplate, item[ModuleConstants.CallbackUrlSetting].TrimEnd('/'), ModuleConstants.CallbackTokenParameter, tokenService.GetCallbackToken(database));
        }

        private static string BuildCallbackUrl(ProfileConfig config, Database database)
        {
            if (string.IsNullOrEmpty(config.CallbackDomain))
            {
                return string.Empty;
            }

            var tokenService = new TokenService();
            return string.Format(CallbackUrlTemplate, config.CallbackDomain.TrimEnd('/'), ModuleConstants.CallbackTokenParameter, tokenService.GetCallbackToken(database));
        }

        public TranslationProfile() { }

        /// <summary>
        /// If the multilist field is absent, SupportedFileFormats keeps its previous value.
        /// </summary>
        private void InitializeFileFormats(Item item)
        {
            var supportedFileFormats = (MultilistField)item.Fields[ModuleConstants.SupportedFileFormatsSetting];
            if (supportedFileFormats != null)
            {
                SupportedFileFormats = supportedFileFormats.GetItems().Select(x => x.Name).ToArray();
            }
        }

        private void InitializeFileFormats(List<string> fileFormats, Database database)
        {
            // Ids that resolve to no item are dropped and only item names are kept. For example,
            // two format items named xml and json give ["xml", "json"].
            SupportedFileFormats = fileFormats.Select(database.GetItem).Where(x => x != null).Select(x => x.Name).ToArray();
        }

        private void InitializeSiteSettings(Item item, Database database)
        {
            var source = database.GetItem(item[ModuleConstants.SourcePathSetting]);
            SourcePath = source == null ? NonExistingPath : source.Paths.FullPath;

            var sourceLanguageItem = database.GetItem(item[ModuleConstants.SourceLanguageSetting]);
            // Falls back to Sitecore's default language when the setting is empty or points at a
            // missing item.
            SourceLanguage = sourceLanguageItem == null ? LanguageManager.DefaultLanguage.Name : sourceLanguageItem.Name;

            var localesList = new List<Locale>();

            foreach (Item child in item.Children)
            {
                var sitecoreLocaleItem = database.GetItem(child[ModuleConstants.SitecoreLocaleSetting]);
                // Skips child rows without a resolvable Sitecore language, and skips the source
                // language itself, so the source language never appears among the target locales.
                if (sitecoreLocaleItem == null || sitecoreLocaleItem.Name == SourceLanguage)
                    continue;

                var language = Language.Parse(sitecoreLocaleItem.Name);

                var targetPath = database.GetItem(child[ModuleConstants.TargetPathSetting]);
                var locale = new Locale
                {
                    Name = language.Name,
                    DisplayName = language.CultureInfo.DisplayName,
                    LanvodexLocale = child[ModuleConstants.LanvodexLocaleSetting],
                    TargetPath = targetPath == null ? string.Empty : targetPath.Paths.FullPath
                };
                // A blank Lanvodex locale defaults to the Sitecore name, so a de-DE row with no
                // mapping sends de-DE.
                if(string.IsNullOrEmpty(locale.LanvodexLocale))
                {
                    locale.LanvodexLocale = locale.Name;
                }
                localesList.Add(locale);
            }

            // OrderBy is deferred, so the sort by display name runs again each time Locales is
            // enumerated.
            Locales = localesList.OrderBy(x => x.DisplayName);
        }

        /// <summary>
        /// Unlike the list overload, this reads the field items from the profile item's own
        /// multilist and doesn't disable security.
        /// </summary>
        public void InitializeTranslatableFields(Item item)
        {
            var sb = new StringBuilder();

            var translatableFields = (MultilistField)item.Fields[ModuleConstants.TranslatableFieldsSetting];
            if (translatableFields != null)
            {
                foreach (Item field in translatableFields.GetItems())
                {
                    sb.AppendFormat("|{0}", field.Name.ToLower());
                }

                TranslatableFields = sb.ToString();
            }
            else
            {
                TranslatableFields = string.Empty;
            }
        }

        public void InitializeTranslatableFields(List<string> fields, Database database)
        {
            var sb = new StringBuilder();

            // Reset first, so an exception while resolving leaves the property empty instead of
            // stale.
            TranslatableFields = string.Empty;

            // Security checks are switched off while resolving, so field items the current user
            // can't read still add their names.
            using (new SecurityDisabler())
            {
                var dataFields = fields.Select(database.GetItem).Where(x => x != null);
                foreach (var field in dataFields)
                {
                    sb.AppendFormat("|{0}", field.Name.ToLower());
                }
            }

            TranslatableFields = sb.ToString();
        }

        private void InitializeTargetWorkflowStates(Item item)
        {
            var targetWorkflowStates = (MultilistField)item.Fields[ModuleConstants.TargetWorkflowStatesSetting];
            if (targetWorkflowStates != null)
            {
                TargetWorkflowStates = targetWorkflowStates.GetItems().ToArray();
            }
        }

        private void InitializeTargetWorkflowStates(List<string> targetWorkflowStates, Database database)
        {
            // Unlike file formats, ids that don't resolve are kept as null entries, so the array
            // has exactly one slot per configured id.
            TargetWorkflowStates = targetWorkflowStates.Select(database.GetItem).ToArray();
        }
        
        /// <summary>
        /// Each call builds a new client. The upload clients are ResilientApiClient instances
        /// returned as BatchApiClient, and the media variant differs only by using MediaProjectId.
        /// </summary>
        public virtual BatchApiClient GetUploader()
        {
            return new ResilientApiClient(GetAuthClient(), ProjectId, CallbackUrl) { ApiClientUid = clientId, ApiGatewayUrl = ApiUrl };
        }

        public virtual BatchApiClient GetMediaUploader()
        {
            return new ResilientApiClient(GetAuthClient(), MediaProjectId, CallbackUrl) { ApiClientUid = clientId, ApiGatewayUrl = ApiUrl };
        }

        public virtual FileApiClient GetTranslator()
        {
            return new FileApiClient(GetAuthClient(), ProjectId, CallbackUrl) { ApiClientUid = clientId, ApiGatewayUrl = ApiUrl };
        }

        /// <summary>
        /// Job, project, audit and published-files clients are built without a callback URL.
        /// </summary>
        public virtual JobApiClient GetJobClient()
        {
            return new JobApiClient(GetAuthClient(), ProjectId) { ApiClientUid = clientId, ApiGatewayUrl = ApiUrl };
        }

        public virtual ProjectApiClient GetProjectClient()
        {
            return new ProjectApiClient(GetAuthClient(), ProjectId) { ApiClientUid = clientId, ApiGatewayUrl = ApiUrl };
        }

        public virtual AuditApiClient<AuditLog> GetAuditClient()
        {
            return new AuditApiClient<AuditLog>(GetAuthClient(), ProjectId) { ApiClientUid = clientId, ApiGatewayUrl = ApiUrl };
        }

        /// <summary>
        /// Wraps a freshly built audit client, so each call gets its own AuditTrail.
        /// </summary>
        public virtual AuditTrail GetAuditTrail()
        {
            return new AuditTrail(GetAuditClient());
        }
        
        public virtual PublishedFilesApiClient GetPublishedFilesClient()
        {
            return new PublishedFilesApiClient(GetAuthClient(), ProjectId) { ApiClientUid = clientId, ApiGatewayUrl = ApiUrl };
        }

        /// <summary>
        /// Same as GetTranslator except that it targets MediaProjectId. Like the media uploader, it
        /// still uses the main CallbackUrl.
        /// </summary>
        public FileApiClient GetMediaTranslator()
        {
            return new FileApiClient(GetAuthClient(), MediaProjectId, CallbackUrl) { ApiClientUid = clientId, ApiGatewayUrl = ApiUrl };
        }

        /// <summary>
        /// Looks up a strategy keyed by the UserIdentifier and TokenSecret pair. On a miss it
        /// builds an OAuth strategy against ApiUrl and stores it under that pair, so later lookups
        /// with the same credentials can reuse it.
        /// </summary>
        public IAuthenticationStrategy GetAuthClient()
        {
            var cache = new AuthenticationCache();
            var strategy = cache.GetFromCache(UserIdentifier, TokenSecret);
            if (strategy != null)
            {
                return strategy;
            }

            strategy = new OAuthAuthenticationStrategy(new AuthApiClient(UserIdentifier, TokenSecret) { ApiGatewayUrl = ApiUrl });
            cache.AddToCache(strategy, UserIdentifier, TokenSecret);
            return strategy;
        }

        /// <summary>
        /// The name match here is exact and case-sensitive, while GetLanvodexLocale and
        /// GetSitecoreLanguage ignore case.
        /// </summary>
        public bool SupportsLocale(string locale)
        {
            if(Locales.Any(x=>  x.Name == locale))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws instead of returning false, so a job for an unmapped language stops before any
        /// client call. The message names both the profile and the language.
        /// </summary>
        public void EnsureLocaleIsSupported(string locale)
        {
            if(!Locales.Any(x => x.Name == locale))
            {
                throw new Exception(string.Format("Profile=\"{0}\" does not contain locale mapping for the sitecore targetLanguage=\"{1}\"", Name, locale));
            }
        }

        /// <summary>
        /// Returns the input unchanged when no row matches or the row's Lanvodex locale is blank.
        /// For example, fr-FR with no locale row comes back as fr-FR.
        /// </summary>
        public virtual string GetLanvodexLocale(string languageName)
        {
            var locale = Locales.FirstOrDefault(x => string.Equals(x.Name, languageName, StringComparison.InvariantCultureIgnoreCase));
            if (locale != null && !string.IsNullOrEmpty(locale.LanvodexLocale))
            {
                return locale.LanvodexLocale;
            }
            return languageName;
        }

        /// <summary>
        /// Reverse of GetLanvodexLocale. If two rows share a Lanvodex locale, the first one in
        /// display-name order wins, and an unmatched code is returned as is.
        /// </summary>
        public string GetSitecoreLanguage(string lanvodexLocale)
        {
            var locale = Locales.FirstOrDefault(x => string.Equals(x.LanvodexLocale, lanvodexLocale, StringComparison.InvariantCultureIgnoreCase));
            if (locale != null && !string.IsNullOrEmpty(locale.Name))
            {
                return locale.Name;
            }
            return lanvodexLocale;
        }

        /// <summary>
        /// Maps a source item path into the locale's target tree. It passes SourcePath and the
        /// locale's TargetPath to ReplaceString with an ordinal case-insensitive comparison.
        /// </summary>
        public string GetTargetItemPath(string sourceItemPath, Locale locale)
        {
            return sourceItemPath.ReplaceString(SourcePath, locale.TargetPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
