/*
 * Gathers the string, character and ID constants the connector shares: audit action names, calling
 * contexts, localization option values, related-item modes, database names, queue status names, a
 * file-name pattern, path and list delimiters, fixed item IDs and paths, and the names of setting
 * fields. Nested static classes group the values that belong together, so callers write them as
 * ModuleConstants.Audit.Download and the like.
 */
using Sitecore.Data;

namespace Lanvodex.Connector.Translation
{
    public static class ModuleConstants
    {
        /// <summary>
        /// Upper-case action labels grouped for audit entries, one per kind of event.
        /// </summary>
        public static class Audit
        {
            public const string Upload = "UPLOAD";
            public const string Download = "DOWNLOAD";
            public const string Lock = "LOCK";
            public const string Unlock = "UNLOCK";
            public const string Cancel = "CANCEL";
            public const string ProfileUpdated = "PROFILE_UPDATED";
            public const string ProfileDeleted = "PROFILE_DELETED";
        }

        /// <summary>
        /// Names of the contexts from which an operation can start.
        /// </summary>
        public static class CallingContext
        {
            public const string Callback = "Callback";
            public const string Command = "Command";
            public const string Schedule = "Schedule";
            public const string Dashboard = "Dashboard";
        }

        /// <summary>
        /// FieldName is a field name; the four values are braced GUID strings kept as text, not as
        /// ID objects like SettingItemID below.
        /// </summary>
        public static class LocalizationOptions
        {
            public const string FieldName = "Localization options";
            public const string IgnoreValue = "{E9DE03D9-B3AD-449B-AC94-9F5D1FB55C30}";
            public const string CopyValue = "{624ED344-08A3-4D89-8537-0BA7B754D2A1}";
            public const string TranslateAsHtml = "{8B30D52E-E290-4B24-8072-DEF051036D72}";
            public const string TranslateAsText = "{80AA53B3-D200-41DB-946C-EECB54AB50A6}";
        }

        /// <summary>
        /// Key and the four mode names are plain strings.
        /// </summary>
        public static class RelatedItems
        {
            public const string Key = "RelatedItems";
            public const string None = "None";
            public const string LinkDB = "LinkDB";
            public const string DataSource = "DataSource";
            public const string DataSourceWithChild = "DataSourceWithChild";
        }

        /// <summary>
        /// The default database to use for finding items
        /// </summary>
        public const string DefaultDatabase = "master";
        public const string CoreDatabase = "core";

        /// <summary>
        /// Queue statuses are kept as these words, not as an enum.
        /// </summary>
        public const string WaitingStatus = "Waiting";
        public const string PushedStatus = "Pushed";
        public const string PulledStatus = "Pulled";
        public const string FailedStatus = "Failed";
        public const string DeletedStatus = "Deleted";

        /// <summary>
        /// Four placeholders joined by underscores, with the last after a dot: string.Format with
        /// "a", "b", "c" and "xml" gives "a_b_c.xml".
        /// </summary>
        public const string FileNamePattern = "{0}_{1}_{2}.{3}";

        /// <summary>
        /// DownloadService uses this to trim item paths and cut off their last segment when
        /// building target levels.
        /// </summary>
        public const char ItemPathSeparator = '/';

        public const char DefaultDelimiter = ',';

        /// <summary>
        /// Fixed item IDs built from braced GUID strings; they are static readonly because ID is a
        /// class and cannot be const.
        /// </summary>
        public static readonly ID SettingItemID = new ID("{56CF9422-1195-49FF-8763-8B09DA469529}");
        public static readonly ID CallbackItemID = new ID("{905AF106-FC6F-4622-9003-84E254E52A1B}");
        public static readonly ID BucketItemID = new ID("{A0CB8836-6AAD-4A98-A54C-E0A1D29586F6}");
        public static readonly ID ProfilesItemID = new ID("{C0B45C40-F3D3-4720-8DA6-C2D7E249B7DF}");
        public static readonly ID ProfileTemplateId = new ID("{EDEEEE96-3846-4A65-AEBF-32343BD78824}");
        public const string ProfilesPath = "/sitecore/system/Modules/Lanvodex Connector/Profiles";

        public const string FieldIdAttribute = "fieldid";
        public const string ApiUrlSetting = "Api Url";
        public const string UserIdentifierSetting = "User Identifier";
        public const string TokenSecretSetting = "Token Secret";
        public const string AuthorizeContent = "Auto authorize content";
        /// <summary>
        /// This is a value ("pending"), unlike RetrievalTypeSetting further down, which is a field
        /// name.
        /// </summary>
        public const string DefaultRetrievalType = "pending";
        public const string SourceLanguageSetting = "Source Language";
        public const string SitecoreLocaleSetting = "Sitecore Locale";
        public const string LanvodexLocaleSetting = "Lanvodex Locale";
        public const string SourcePathSetting = "Source Path";
        public const string TargetPathSetting = "Target Path";
        public const string TranslatableFieldsSetting = "Translatable Fields";
        public const string ProjectIdSetting = "Project Id";
        public const string EnabledSetting = "Enabled";
        public const string MediaProjectIdSetting = "Media Project Id";
        public const string CallbackUrlSetting = "Callback Domain";
        public const string SupportedFileFormatsSetting = "Supported File Formats";
        public const string ConnectionStringName = @"SitecoreLocalization";
        public const string IconUrlPrefix = @"/~/icon/";
        
        public const int TranslationComplete = 100;
        public const string RetrievalTypeSetting = "Retrieval Type";
        public const string DisableSslValidationSetting = "Disable SSL certificate validation";
        public const string CallbackTokenParameter = "CallbackToken";
        public const string CallbackTokenSetting = "Callback Token";
        public const string BucketNameSetting = "Bucket Name";
        public const string HtmlTag = "html";
        public const string TextTag = "txt";
        /// <summary>
        /// Unlike its neighbours this is a static field, not a const, so it is read at run time and
        /// can be reassigned.
        /// </summary>
        public static string TargetWorkflowStatesSetting = "Target Workflow States";
    }
}
