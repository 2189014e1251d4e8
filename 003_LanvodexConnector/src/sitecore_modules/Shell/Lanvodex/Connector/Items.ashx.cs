/*
 * An HTTP handler that serves the translation queue grid as DataTables server-side JSON. After the
 * access check it builds a map of language display names from master. It then turns the query
 * string into paging, sorting and filter criteria, asks TranslationQueue for one page, and formats
 * each queued entry as a row of HTML cell strings. Nothing is written when access is refused.
 * IsReusable is false, so the languages map is never shared between requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Security;
using Lanvodex.Connector.Translation.Status;
using PetaPoco;
using Sitecore;
using Sitecore.Data;
using Sitecore.Data.Managers;
using Sitecore.Globalization;

namespace Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector
{
  public class Items : IHttpHandler
  {
    public void ProcessRequest(HttpContext context)
    {
      if (SecurityManager.AccessAllowed())
      {
        Initialize();

        var query = HttpContext.Current.Request.QueryString;

        // Missing length, start or draw values fall back to 0.
        var page = new DataTablesPageRequest
        {
          DisplayLength = MainUtil.GetInt(query[LengthParamName], 0),
          DisplayStart = MainUtil.GetInt(query[StartParamName], 0),
          Search = GetSearch(),
          OrderBy = GetOrderByColumn(query),
          OrderDir = GetOrderDir(query)
        };

        var translationQueue = new TranslationQueue();
        var result = translationQueue.FindItems(page);
        var queuedItems = result.Items;

        var rootObject = GetData(queuedItems.ToList());
        // draw is echoed back so the grid can match responses to requests. Both record counts come
        // from the same TotalItems.
        rootObject.draw = MainUtil.GetInt(query[DrawParamName], 0);
        rootObject.recordsTotal = result.TotalItems;
        rootObject.recordsFiltered = result.TotalItems;

        var json = JsonConvert.SerializeObject(rootObject);

        // Required by the DataTables component.
        context.Response.ContentType = JsonContentType;
        context.Response.Write(json);
      }
    }

    private string GetOrderDir(NameValueCollection query)
    {
      // Only the exact value asc sorts ascending; anything else, including a missing parameter,
      // sorts descending.
      return query[OrderDirParamName] == "asc" ? "ASC" : "DESC";
    }

    private string GetOrderByColumn(NameValueCollection query)
    {
      // Column 1 sorts by Path and column 9 by Submitted, matching the cell order in GetData. Any
      // other index, or none, sorts by Applied.
      if (query[OrderByParamName] == PathColumnIndex)
      {
        return "Path";
      }

      if (query[OrderByParamName] == SubmittedColumnIndex)
      {
        return "Submitted";
      }

      return "Applied";
    }

    private void Initialize()
    {
      // Maps each master-database language name to its culture display name for the source and
      // target cells.
      var database = Sitecore.Data.Database.GetDatabase("master");
      var allLanguages = LanguageManager.GetLanguages(database);
      foreach (var language in allLanguages)
      {
        languages.Add(language.Name, language.CultureInfo.DisplayName);
      }
    }

    private static DataTableSearch GetSearch()
    {
      var search = new DataTableSearch();

      var query = HttpContext.Current.Request.QueryString;
      // Multi-value filters arrive as comma-separated strings under bracketed keys. An absent or
      // empty parameter leaves that filter unset.
      var queryLanguages = query["languages[]"];
      var queryUsers = query["submitters[]"];
      var queryStatuses = query["statuses[]"];
      var queryContentTypes = query["contentType[]"];
      var queryPath = query["path"];

      if (!string.IsNullOrEmpty(queryPath))
      {
        search.Path = queryPath;
      }
      if (!string.IsNullOrEmpty(queryLanguages))
      {
        search.Languages = queryLanguages.Split(new[] { ',' }).ToList();
      }
      if (!string.IsNullOrEmpty(queryUsers))
      {
        search.Submitters = queryUsers.Split(new[] { ',' }).ToList();
      }
      if (!string.IsNullOrEmpty(queryStatuses))
      {
        search.Statuses = queryStatuses.Split(new[] { ',' }).ToList();
      }
      if (!string.IsNullOrEmpty(queryContentTypes))
      {
        search.Content = queryContentTypes.Split(new[] { ',' }).ToList();
      }

      return search;
    }

    /// <summary>
    /// Each row has eleven cells in a fixed order: id, content-editor link, source language, target
    /// language, status with the last error as tooltip, content type, percent complete, submitter,
    /// word count, submitted date and applied date.
    /// </summary>
    private RootObject GetData(List<QueuedItem> items)
    {
      var rootObject = new RootObject();
      rootObject.data = new List<List<string>>();
      foreach (var item in items)
      {
        var rowData = new List<string>();

        rowData.Add(item.Id.ToString());

        rowData.Add(string.Format("<a href='{0}' target='_blank'>{1}</a>", item.ItemId.ContentEditorUrl(item.SourceLanguage), item.Path));

        rowData.Add(GetSourceLanguage(item));
        rowData.Add(GetTargetLanguage(item));

        var status = StatusManager.GetStatus(item);
        rowData.Add(string.Format("<span title='{0}'>{1}</span>", item.LastError, status));

        // Only content rows get the lanvodexCompletion span with item ID and target-language
        // attributes; media rows show a bare percentage.
        if (item.MediaContent)
        {
          rowData.Add(Translate.Text(MediaFileType));
          rowData.Add(string.Format(PercentCompleteMediaTemplate, item.PercentComplete));
        }
        else
        {
          rowData.Add(Translate.Text(ContentFileType));
          rowData.Add(string.Format(PercentCompleteTemplate, item.ItemId, item.TargetLanguage, item.PercentComplete));
        }

        rowData.Add(item.SubmittedBy);

        // A zero word count leaves the cell empty instead of showing 0.
        rowData.Add(item.WordCount > 0 ? item.WordCount.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty);

        // A hidden ISO date precedes the visible short date, so sorting the cell text follows
        // chronological order; the tooltip shows the long form with the time.
        rowData.Add(string.Format(
          DateFormatString,
          DateUtil.ToIsoDate(item.Submitted),
          item.Submitted.ToString(LongDateFormat),
          item.Submitted.ToString(ShortDateFormat)));

        if (item.Applied.HasValue)
        {
          rowData.Add(string.Format(
            DateFormatString,
            DateUtil.ToIsoDate(item.Applied.Value),
            item.Applied.Value.ToString(LongDateFormat),
            item.Applied.Value.ToString(ShortDateFormat)));
        }
        else
        {
          // Unapplied entries still get a cell, which keeps every row at eleven cells.
          rowData.Add("<span></span>");
        }

        rootObject.data.Add(rowData);
      }

      return rootObject;
    }

    /// <summary>
    /// Falls back to the raw language name when master does not define that language.
    /// </summary>
    private string GetTargetLanguage(QueuedItem item)
    {
      return languages.ContainsKey(item.TargetLanguage) ? languages[item.TargetLanguage] : item.TargetLanguage;
    }

    private string GetSourceLanguage(QueuedItem item)
    {
      return languages.ContainsKey(item.SourceLanguage) ? languages[item.SourceLanguage] : item.SourceLanguage;
    }

    private const string JsonContentType = "application/json";

    private const string PercentCompleteTemplate = "<span class='lanvodexCompletion' itemId='{0}' targetLanguage='{1}'>{2}%</span>";

    private const string PercentCompleteMediaTemplate = "<span>{0}%</span>";

    private const string ContentFileType = "Content";

    private const string MediaFileType = "Media File";

    private const string LongDateFormat = "dd MMM, yyyy hh:mm:ss tt";

    private const string ShortDateFormat = "dd MMM, yyyy";

    private const string LengthParamName = "length";

    private const string StartParamName = "start";

    private const string DrawParamName = "draw";

    private const string OrderByParamName = "orderby";

    private const string OrderDirParamName = "orderdir";

    private const string PathColumnIndex = "1";

    private const string SubmittedColumnIndex = "9";

    /// <summary>
    /// The placeholders are {0} hidden ISO date, {1} long-date tooltip and {2} visible short date.
    /// </summary>
    private const string DateFormatString = "<span style=\"display:none\">{0}</span><span title='{1}'>{2}</span>";

    /// <summary>
    /// Filled by Initialize on each request.
    /// </summary>
    private readonly Dictionary<string, string> languages = new Dictionary<string, string>();

    public bool IsReusable
    {
      get
      {
        return false;
      }
    }
  }
}
