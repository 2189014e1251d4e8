// Stand-in for the product maker's API client base (only the members the connector calls): JSON over HTTPS.
/*
 * Contract with the server stand-in (stubs/LanvodexServer).
 *
 * Base address: ApiGatewayUrl, e.g. https://localhost:5443 (a client given none uses the one of the
 * AuthApiClient behind its OAuthAuthenticationStrategy). Bodies are UTF-8 JSON ("Content-Type:
 * application/json"); names below are the JSON names, exactly as written. Every call except
 * /auth/authenticate carries "Authorization: Bearer {accessToken}". Clients made by a profile also send
 * "User-Agent: {client}/{version}". {projectId}, {translationJobUid}, {batchUid} are path segments;
 * fileUri, localeId, retrievalType, jobName are URL-escaped query values (a fileUri may hold '/').
 *
 * Errors: any non-2xx status answers {"message": "text"}. The client throws an exception whose Message is
 * that text (the raw body, or the status line when the body is empty) and whose Source is "Lanvodex.Api";
 * status 429 throws Lanvodex.Api.Exceptions.ThrottlingException (the connector retries uploads on it).
 * Bad credentials or a bad/expired token: 401, message containing "Unauthorized".
 * A fileUri the project does not hold: 404, message containing "could not be found (Field: fileUri)".
 * A projectId unknown or not the token user's: 404 with a message that does not contain "Unauthorized".
 *
 * POST   /auth/authenticate
 *        {"userIdentifier": "...", "userSecret": "..."} -> {"accessToken": "...", "expiresIn": 3600}
 *        expiresIn is seconds; the client asks for a new token when it has run out.
 * GET    /projects/{projectId}
 *        -> {"projectId": "...", "accountUid": "...", "targetLocales": [{"localeId": "fr-FR"}]}
 * GET    /projects/{projectId}/jobs?jobName={name}
 *        -> {"items": [Job]}  all jobs when jobName is empty, else the jobs whose jobName equals it
 * GET    /projects/{projectId}/jobs/{translationJobUid} -> Job
 * POST   /projects/{projectId}/jobs
 *        {"jobName", "description", "dueDate", "targetLocaleIds": ["fr-FR"]} -> Job (status AWAITING_AUTHORIZATION)
 * PUT    /projects/{projectId}/jobs/{translationJobUid}
 *        {"jobName", "description", "dueDate"} -> Job
 *        Job = {"translationJobUid", "jobName", "jobStatus", "dueDate", "description"}; dueDate is ISO 8601 UTC;
 *        jobStatus is AWAITING_AUTHORIZATION, IN_PROGRESS or COMPLETED (all its files translated).
 * POST   /projects/{projectId}/batches
 *        {"translationJobUid", "authorize": true, "callbackUrl": "..." or ""} -> {"batchUid": "..."}
 * POST   /projects/{projectId}/batches/{batchUid}/file
 *        {"fileUri", "fileType": "xml" or a media extension, "localeIds": ["fr-FR"], "authorize": true,
 *         "content": "<base64 of the file's bytes>"} -> {}
 *        stores the file in the batch (replacing an earlier file of the same fileUri), for those locales.
 * POST   /projects/{projectId}/batches/{batchUid}/execute  {} -> {}
 *        adds the batch's files to the project and its job; with the batch's authorize the job goes
 *        IN_PROGRESS and the files' locales are authorized (their strings wait for translation).
 *        When a file of the batch is translated for a locale, the server GETs callbackUrl with
 *        "&fileUri={fileUri}&locale={localeId}" appended (when callbackUrl is not empty).
 * GET    /projects/{projectId}/files -> {"items": [{"fileUri": "..."}]}
 * DELETE /projects/{projectId}/files?fileUri=... -> {}
 * GET    /projects/{projectId}/files/status?fileUri=...
 *        -> {"fileUri", "totalWordCount", "items": [{"localeId", "totalStringCount", "excludedStringCount",
 *            "authorizedStringCount", "authorizedWordCount", "completedStringCount"}]}
 *        per locale: authorized = authorized and not yet translated, completed = translated.
 * GET    /projects/{projectId}/files/translated?fileUri=...&localeId=...[&retrievalType=pending|published]
 *        -> the file's bytes in that locale (the uploaded file with the translations made so far;
 *           "published" only with published translations). No retrievalType: as "published".
 * GET    /projects/{projectId}/files/published
 *        -> {"items": [{"fileUri", "localeId", "publishDate"}]} the (file, locale) pairs published in the
 *           last 24 hours, publishDate ISO 8601 UTC.
 * POST   /projects/{projectId}/audit   an audit record -> {}
 *        record = {"actionType", "actionTime", "clientUserId", "clientUserName", "clientUserEmail", "fileUri",
 *        "envId", "sourceLocaleId", "targetLocaleIds": [...], "translationJobUid", "translationJobName",
 *        "translationJobDueDate" (ISO 8601 or null), "translationJobAuthorize", "batchUid", "description",
 *        "clientData": {"ItemId", "Path", "SourceDatabase", "SourceVersion", "TargetVersion", "LastPublished",
 *        "Locked", "Source", "ProfileName"}}; the server stores it as sent.
 * POST   /projects/{projectId}/audit/search
 *        {"query": {"field": "value", ...}, "sort": "actionTime:desc", "limit": 10, "offset": 0}
 *        -> {"items": [record], "totalCount": N}  (totalCount before paging; limit <= 0: all)
 *        A record matches when every query entry matches. Key: field names split by '|' (dotted for
 *        clientData, e.g. "clientData.ItemId|clientData.Path|fileUri"; the empty key means any text field);
 *        value: alternatives split by '|'; a trailing '*' matches as a prefix, else equal; case-insensitive.
 *        An entry matches when some field (any element of a list field) matches some alternative.
 *        sort: "field:asc" or "field:desc".
 * (The connector's CloudLogger, not this client, POSTs {"records": [{"level_name", "channel", "datetime",
 *  "context": {"projectId", "host"}, "message"}]} to its own fixed address .../updates/status, no token.)
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanvodex.Api.Authentication;
using Lanvodex.Api.Exceptions;
using Lanvodex.Api.Model;

namespace Lanvodex.Api
{
    public abstract class ApiClientBase
    {
        public const string SourceName = "Lanvodex.Api";

        private readonly IAuthenticationStrategy auth;
        private readonly string projectId;
        private string apiGatewayUrl;

        public ClientUid ApiClientUid { get; set; }

        public string ApiGatewayUrl
        {
            get
            {
                var oauth = auth as OAuthAuthenticationStrategy;
                return string.IsNullOrEmpty(apiGatewayUrl) && oauth != null ? oauth.ApiGatewayUrl : apiGatewayUrl;
            }
            set { apiGatewayUrl = value; }
        }

        protected ApiClientBase()
        {
        }

        protected ApiClientBase(IAuthenticationStrategy auth, string projectId)
        {
            this.auth = auth;
            this.projectId = projectId;
        }

        protected string ProjectPath(string rest)
        {
            return "/projects/" + Query(projectId) + rest;
        }

        protected static string Query(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        protected T Call<T>(string method, string path, object body = null)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Call(method, path, body)));
        }

        protected byte[] Call(string method, string path, object body = null)
        {
            if (string.IsNullOrEmpty(ApiGatewayUrl))
                throw new InvalidOperationException("ApiGatewayUrl is not set.");
            var request = (HttpWebRequest)WebRequest.Create(ApiGatewayUrl.TrimEnd('/') + path);
            request.Method = method;
            request.Accept = "application/json";
            if (auth != null)
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + auth.GetToken();
            if (ApiClientUid != null)
                request.UserAgent = ApiClientUid.client + "/" + ApiClientUid.version;
            if (body != null)
            {
                var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                request.ContentType = "application/json";
                request.ContentLength = data.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            }
            return GetResponse(request);
        }

        protected byte[] GetResponse(WebRequest request)
        {
            try
            {
                using (var response = request.GetResponse())
                    return ReadAll(response);
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)e.Response)
                {
                    var body = Encoding.UTF8.GetString(ReadAll(response));
                    var message = body;
                    try
                    {
                        message = (string)JObject.Parse(body)["message"] ?? body;
                    }
                    catch (JsonException)
                    {
                    }
                    if (string.IsNullOrEmpty(message))
                        message = (int)response.StatusCode + " " + response.StatusDescription;
                    if ((int)response.StatusCode == 429)
                        throw new ThrottlingException(message);
                    throw new Exception(message) { Source = SourceName };
                }
            }
        }

        private static byte[] ReadAll(WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
