/*
 * Serves one page of audit log entries as JSON for a server-side paging grid. The response holds
 * draw, recordsTotal, recordsFiltered and data rows of ten HTML strings each. After the access
 * check, it caches master-database language names and reads paging and filter values from the
 * query string. The named profile's audit client then fetches entries newest first, and GetData
 * turns each entry into display cells. Any failure after the access check is logged and answered
 * with an empty JSON array instead. Callers who are not allowed access get no body at all.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Lanvodex.Api.Model;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Security;
using Lanvodex.Connector.Translation.Profile;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Newtonsoft.Json;

namespace Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector
{
    public class AuditApi : IHttpHandler
    {
        private const string JsonContentType = "application/json";
        private const string LengthParamName = "length";
        private const string StartParamName = "start";
        private const string DrawParamName = "draw";

        private const string ShortDateFormat = "dd MMM, yyyy";
        private const string LongDateFormat = "dd MMM, yyyy hh:mm:ss tt";
        private const string DateFormatString = "<span style=\"display:none\">{0}</span><span title='{1}'>{2}</span>";
        private const string ExternalLinkTemplate = "<a href='{0}' target='_blank'>{1}</a>";
        /// <summary>
        /// Maps language codes to display names and is filled by Initialize. IsReusable is false,
        /// so each request starts with an empty dictionary.
        /// </summary>
        private readonly Dictionary<string, string> languages = new Dictionary<string, string>();

        public void ProcessRequest(HttpContext context)
        {
            if (SecurityManager.AccessAllowed())
            {
                try
                {
                    Initialize();
                    NameValueCollection queryString = HttpContext.Current.Request.QueryString;
                    // Missing or non-numeric length and start values become 0.
                    var request = new AuditLogPageRequest
                    {
                        DisplayLength = MainUtil.GetInt(queryString[LengthParamName], 0),
                        DisplayStart = MainUtil.GetInt(queryString[StartParamName], 0),
                        Search = GetSearch()
                    };

                    // First throws when no profile has the requested name, including when the
                    // profile parameter is absent. The catch below then returns an empty array.
                    var profile = new ProfileService().GetAllProfiles().First(x => x.Name == request.Search.Profile);
                    // Entries are sorted by actionTime descending. DisplayLength and DisplayStart
                    // are passed through as received.
                    var auditLogList = profile.GetAuditClient().GetPage(
                        BuildSearchQuery(request, profile),
                        "actionTime:desc",
                        request.DisplayLength,
                        request.DisplayStart);

                    List<AuditLog> items = auditLogList.items;
                    var data = GetData(items.ToList(), profile);
                    // The draw value is echoed back from the request unchanged.
                    data.draw = MainUtil.GetInt(queryString[DrawParamName], 0);
                    data.recordsTotal = auditLogList.totalCount;
                    // Both totals get the service's totalCount for the filtered query.
                    data.recordsFiltered = auditLogList.totalCount;

                    var json = JsonConvert.SerializeObject(data);
                    
                    context.Response.ContentType = JsonContentType;
                    context.Response.Write(json);
                }
                catch (Exception ex)
                {
                    LanvodexLogger.Log.Error("Failed to load Audit Logs", ex);
                    // The error reply is a bare JSON array, not the object with draw and record
                    // counts.
                    var json = JsonConvert.SerializeObject(new List<AuditLog>());

                    context.Response.ContentType = JsonContentType;
                    context.Response.Write(json);
                }
            }
        }

        /// <summary>
        /// Builds the filter map. envId always holds the profile's bucket name, text filters get a
        /// trailing *, and multi-value filters are joined with a pipe. Example: item
        /// "/sitecore/content" with languages de-DE and fr-FR gives
        /// clientData.ItemId|clientData.Path|fileUri = "/sitecore/content*" and targetLocaleIds =
        /// "de-DE|fr-FR".
        /// </summary>
        private static Dictionary<string, string> BuildSearchQuery(AuditLogPageRequest request, TranslationProfile profile)
        {
            var searchQuery = new Dictionary<string, string>();

            searchQuery.Add("envId", profile.BucketName);

            if (!string.IsNullOrEmpty(request.Search.Query))
            {
                // The free-text query is stored under an empty key.
                searchQuery.Add(string.Empty, $"{request.Search.Query}*");
            }

            if (!string.IsNullOrEmpty(request.Search.Item))
            {
                searchQuery.Add("clientData.ItemId|clientData.Path|fileUri", $"{request.Search.Item}*");
            }

            if (!string.IsNullOrEmpty(request.Search.Submitter))
            {
                searchQuery.Add("clientUserId", $"{request.Search.Submitter}*");
            }

            if (!string.IsNullOrEmpty(request.Search.Job))
            {
                searchQuery.Add("translationJobName|translationJobUid", $"{request.Search.Job}*");
            }

            if (request.Search.Language != null && request.Search.Language.Any())
            {
                searchQuery.Add("targetLocaleIds", string.Join("|", request.Search.Language.ToArray()));
            }

            if (request.Search.EventType != null && request.Search.EventType.Any())
            {
                searchQuery.Add("actionType", string.Join("|", request.Search.EventType.ToArray()));
            }

            return searchQuery;
        }

        private void Initialize()
        {
            // Maps each master-database language name to its culture display name, for example
            // de-DE to German (Germany) under an English UI culture.
            foreach (Language language in LanguageManager.GetLanguages(Database.GetDatabase("master")))
            {
                languages.Add(language.Name, language.CultureInfo.DisplayName);
            }
        }

        private static AuditLogSearch GetSearch()
        {
            var search = new AuditLogSearch();
            NameValueCollection queryString = HttpContext.Current.Request.QueryString;
            search.Query = queryString["query"];
            search.Item = queryString["item"];
            search.Job = queryString["job"];
            search.Submitter = queryString["submitter"];
            search.Profile = queryString["profile"];
            // The query-string collection joins repeated keys with commas, so splitting on commas
            // handles both repeated language[] keys and one comma-separated value. When a key is
            // absent, its list stays as the new AuditLogSearch left it, and BuildSearchQuery
            // checks for null.
            if (!string.IsNullOrEmpty(queryString["language[]"]))
            {
                search.Language = queryString["language[]"].Split(',').ToList();
            }
            if (!string.IsNullOrEmpty(queryString["eventType[]"]))
            {
                search.EventType = queryString["eventType[]"].Split(',').ToList();
            }
            return search;
        }

        /// <summary>
        /// Each entry becomes ten cells, in this order: item link, source language, first target
        /// language, source version link, target version link, job link, submitter, action type,
        /// date and description. Path, job name, user and description are HTML-encoded.
        /// </summary>
        private RootObject GetData(List<AuditLog> items, TranslationProfile profile)
        {
            var root = new RootObject();
            root.data = new List<List<string>>();
            // The account id is fetched once per call and used in every job link.
            var accountId = profile.GetProjectClient().GetProjectData().accountUid;

            foreach (var item in items)
            {
                var list = new List<string>();
                // Links to the item in the Content Editor in its source language, with the encoded
                // path as the link text.
                list.Add(string.Format(ExternalLinkTemplate, item.clientData.ItemId.ContentEditorUrl(item.sourceLocaleId), HttpUtility.HtmlEncode(item.clientData.Path)));
                list.Add(GetLanguage(item.sourceLocaleId));
                list.Add(GetLanguage(item.targetLocaleIds?.FirstOrDefault()));
                // A null version becomes 0 in the link URL. The link text formats the nullable
                // value directly, so it is empty when the version is null.
                list.Add(string.Format(ExternalLinkTemplate, item.clientData.ItemId.ContentEditorUrl(item.sourceLocaleId, item.clientData.SourceVersion.GetValueOrDefault()), item.clientData.SourceVersion));
                list.Add(string.Format(ExternalLinkTemplate, item.clientData.ItemId.ContentEditorUrl(item.sourceLocaleId, item.clientData.TargetVersion.GetValueOrDefault()), item.clientData.TargetVersion));
                list.Add(string.Format(ExternalLinkTemplate, item.translationJobUid.JobUrl(profile.ProjectId, accountId), HttpUtility.HtmlEncode(item.translationJobName)));
                list.Add(HttpUtility.HtmlEncode(item.clientUserId));
                list.Add(item.actionType.CapitalizeFirstLetter().ReplaceUnderscoreWithSpace());
                // A hidden ISO date comes first and gives the cell a sortable value. The title
                // shows the long form and the visible text the short form.
                list.Add(string.Format(DateFormatString, DateUtil.ToIsoDate(item.actionTime), item.actionTime.ToString(LongDateFormat), item.actionTime.ToString(ShortDateFormat)));
                list.Add(HttpUtility.HtmlEncode(item.description));
                root.data.Add(list);
            }

            return root;
        }

        /// <summary>
        /// Returns the display name for a known code. An unknown, null or empty value comes back
        /// unchanged.
        /// </summary>
        private string GetLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return language;
            }
            if (languages.ContainsKey(language))
            {
                return languages[language];
            }
            return language;
        }

        public bool IsReusable => false;
    }

    public class RootObject
    {
        public List<List<string>> data { get; set; }
        public int draw;
        public long recordsTotal;
        public long recordsFiltered;
    }
}
