// Stand-in for the translation cloud: the API of stubs/Lanvodex.Api/ApiClientBase.cs, the command websocket and operator endpoints.
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using LanvodexServer;

// Requests run one at a time per project and block while they do, so the pool starts with threads enough for TLS handshakes.
ThreadPool.SetMinThreads(64, 64);
var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
Store.Load(config["LANVODEX_DATA"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(int.Parse(config["LANVODEX_PORT"] ?? "5443"), l => l.UseHttps(https =>
{
    https.ServerCertificate = X509Certificate2.CreateFromPemFile(config["LANVODEX_CERT"], config["LANVODEX_KEY"]);
#pragma warning disable SYSLIB0039
    https.SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
#pragma warning restore SYSLIB0039
})));
var app = builder.Build();
app.UseWebSockets();
var http = new HttpClient();

IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);
Project P(HttpContext c) => (Project)c.Items["project"];
object JobJson(Project p, Job j) => new { translationJobUid = j.Uid, jobName = j.Name, jobStatus = Store.JobStatus(p, j), dueDate = j.DueDate, description = j.Description };
IResult NoFile(string fileUri) => Error(404, $"File {fileUri} could not be found (Field: fileUri)");
async Task<byte[]> ReadBody(HttpRequest r)
{
    var m = new MemoryStream();
    await r.Body.CopyToAsync(m);
    return m.ToArray();
}

app.MapPost("/auth/authenticate", (User u) =>
{
    if (!Store.Data.users.Any(x => x.userIdentifier == u.userIdentifier && x.userSecret == u.userSecret))
        return Error(401, "Unauthorized: bad userIdentifier or userSecret");
    var token = Guid.NewGuid().ToString("N");
    lock (Store.Sync)
        Store.Tokens[token] = (u.userIdentifier, DateTime.UtcNow.AddSeconds(3600));
    return Results.Json(new { accessToken = token, expiresIn = 3600 });
});

var api = app.MapGroup("/projects/{projectId}").AddEndpointFilter(async (fc, next) =>
{
    var c = fc.HttpContext;
    var auth = c.Request.Headers.Authorization.ToString();
    var user = Store.TokenUser(auth.StartsWith("Bearer ") ? auth.Substring(7) : null);
    if (user == null)
        return Error(401, "Unauthorized: missing, bad or expired token");
    var id = (string)c.Request.RouteValues["projectId"];
    c.Items["project"] = Store.UserProject(user, id);
    if (c.Items["project"] == null)
        return Error(404, $"Project {id} not found");
    lock (c.Items["project"])
        return next(fc).AsTask().Result;
});

api.MapGet("", (HttpContext c) => new { P(c).projectId, P(c).accountUid, targetLocales = P(c).targetLocales.Select(l => new { localeId = l }) });

api.MapGet("/jobs", (HttpContext c, string jobName) =>
    new { items = P(c).Jobs.Values.Where(j => string.IsNullOrEmpty(jobName) || j.Name == jobName).Select(j => JobJson(P(c), j)).ToList() });

api.MapGet("/jobs/{uid}", (HttpContext c, string uid) =>
    P(c).Jobs.TryGetValue(uid, out var j) ? Results.Json(JobJson(P(c), j)) : Error(404, $"Job {uid} not found"));

api.MapPost("/jobs", (HttpContext c, JobBody b) =>
{
    if (string.IsNullOrEmpty(b.jobName))
        return Error(400, "jobName is required");
    var j = new Job { Uid = Guid.NewGuid().ToString("N"), Name = b.jobName, Description = b.description, DueDate = b.dueDate };
    P(c).Jobs[j.Uid] = j;
    return Results.Json(JobJson(P(c), j));
});

api.MapPut("/jobs/{uid}", (HttpContext c, string uid, JobBody b) =>
{
    if (!P(c).Jobs.TryGetValue(uid, out var j))
        return Error(404, $"Job {uid} not found");
    (j.Name, j.Description, j.DueDate) = (b.jobName ?? j.Name, b.description, b.dueDate);
    return Results.Json(JobJson(P(c), j));
});

api.MapPost("/batches", (HttpContext c, BatchBody b) =>
{
    if (b.translationJobUid == null || !P(c).Jobs.ContainsKey(b.translationJobUid))
        return Error(400, $"Job {b.translationJobUid} not found (Field: translationJobUid)");
    var batch = new Batch { Uid = Guid.NewGuid().ToString("N"), JobUid = b.translationJobUid, Authorize = b.authorize, CallbackUrl = b.callbackUrl };
    P(c).Batches[batch.Uid] = batch;
    return Results.Json(new { batchUid = batch.Uid });
});

api.MapPost("/batches/{batchUid}/file", (HttpContext c, string batchUid, FileBody b) =>
{
    // A batch of one project of the account takes files of its other projects too (media files go to the media project).
    var batch = Store.Data.projects.Where(p => p.accountUid == P(c).accountUid).Select(p => p.Batches.GetValueOrDefault(batchUid)).FirstOrDefault(x => x != null);
    if (batch == null)
        return Error(404, $"Batch {batchUid} not found");
    if (string.IsNullOrEmpty(b.fileUri) || b.content == null)
        return Error(400, "fileUri and content are required");
    batch.Files[b.fileUri] = b;
    batch.Targets[b.fileUri] = P(c);
    return Results.Json(new { });
});

api.MapPost("/batches/{batchUid}/execute", (HttpContext c, string batchUid) =>
{
    if (!P(c).Batches.TryGetValue(batchUid, out var batch))
        return Error(404, $"Batch {batchUid} not found");
    var job = P(c).Jobs[batch.JobUid];
    job.Authorized |= batch.Authorize;
    foreach (var b in batch.Files.Values)
    {
        var target = batch.Targets[b.fileUri];
        if (!target.Files.TryGetValue(b.fileUri, out var file))
            target.Files[b.fileUri] = file = new CloudFile { Uri = b.fileUri };
        (file.Type, file.Content, file.CallbackUrl) = (b.fileType, Convert.FromBase64String(b.content), batch.CallbackUrl);
        foreach (var locale in b.localeIds ?? new string[0])
            file.Locales[locale] = new LocaleState { Authorized = batch.Authorize && b.authorize };
        job.FileUris.Add(b.fileUri);
    }
    return Results.Json(new { });
});

api.MapGet("/files", (HttpContext c) => new { items = P(c).Files.Keys.Select(u => new { fileUri = u }).ToList(), totalCount = P(c).Files.Count });

api.MapDelete("/files", (HttpContext c, string fileUri) =>
    fileUri != null && P(c).Files.Remove(fileUri) ? Results.Json(new { }) : NoFile(fileUri));

api.MapGet("/files/status", (HttpContext c, string fileUri) =>
{
    if (fileUri == null || !P(c).Files.TryGetValue(fileUri, out var f))
        return NoFile(fileUri);
    var (strings, words) = Store.Count(f);
    return Results.Json(new
    {
        fileUri,
        totalWordCount = words,
        items = f.Locales.Select(l => new
        {
            localeId = l.Key,
            totalStringCount = strings,
            excludedStringCount = 0,
            authorizedStringCount = l.Value.Authorized && l.Value.Translation == null ? strings : 0,
            authorizedWordCount = l.Value.Authorized && l.Value.Translation == null ? words : 0,
            completedStringCount = l.Value.Translation != null ? strings : 0
        }).ToList()
    });
});

api.MapGet("/files/translated", (HttpContext c, string fileUri, string localeId) =>
{
    if (fileUri == null || !P(c).Files.TryGetValue(fileUri, out var f))
        return NoFile(fileUri);
    return Results.Bytes(f.Locales.TryGetValue(localeId ?? string.Empty, out var l) && l.Translation != null ? l.Translation : f.Content);
});

api.MapGet("/files/published", (HttpContext c) => new
{
    items = P(c).Files.Values.SelectMany(f => f.Locales.Where(l => l.Value.Published > DateTime.UtcNow.AddHours(-24))
        .Select(l => new { fileUri = f.Uri, localeId = l.Key, publishDate = l.Value.Published.Value })).ToList()
});

api.MapPost("/audit", (HttpContext c, JsonObject record) =>
{
    P(c).Audit.Add(record);
    return new { };
});

api.MapPost("/audit/search", (HttpContext c, SearchBody b) =>
{
    var found = P(c).Audit.Where(r => Store.Matches(r, b.query ?? new Dictionary<string, string>())).ToList();
    var sort = (b.sort ?? string.Empty).Split(':');
    if (sort[0] != string.Empty)
    {
        var comparer = Comparer<string>.Create(Store.Compare);
        Func<JsonObject, string> key = r => Store.Values(r, sort[0]).FirstOrDefault();
        found = (sort.Length > 1 && sort[1] == "desc" ? found.OrderByDescending(key, comparer) : found.OrderBy(key, comparer)).ToList();
    }
    return new { items = found.Skip(b.offset).Take(b.limit > 0 ? b.limit : int.MaxValue), totalCount = found.Count };
});

app.MapPost("/updates/status", (JsonObject body) =>
{
    lock (Store.Sync)
        Store.Logs.AddRange((body["records"] as JsonArray ?? new JsonArray()).Select(r => r?.DeepClone()));
    return new { };
});

app.MapPost("/upload", async (HttpContext c, string projectId, string rid) =>
{
    var answer = new Answer { projectId = projectId, rid = rid, contentType = c.Request.ContentType, time = DateTime.UtcNow, Body = await ReadBody(c.Request) };
    lock (Store.Sync)
        Store.Answers.Add(answer);
    return new { response = new { code = "SUCCESS", data = (string)null, messages = new string[0] } };
});

app.Map("/command/websocket", async (HttpContext c, string accessToken, string projectId) =>
{
    if (!c.WebSockets.IsWebSocketRequest)
        return Error(400, "websocket expected");
    using var socket = await c.WebSockets.AcceptWebSocketAsync();
    var ok = Store.UserProject(Store.TokenUser(accessToken), projectId) != null;
    await socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(new { cmd = ok ? "authenticationSuccess" : "authenticationError" }), WebSocketMessageType.Text, true, default);
    if (ok)
        lock (Store.Sync)
            Store.Sockets[projectId] = socket;
    var buffer = new byte[4096];
    try
    {
        while ((await socket.ReceiveAsync(buffer, default)).MessageType != WebSocketMessageType.Close)
        {
        }
        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default);
    }
    catch (WebSocketException)
    {
    }
    lock (Store.Sync)
        if (ok && Store.Sockets.GetValueOrDefault(projectId) == socket)
            Store.Sockets.Remove(projectId);
    return Results.Empty;
});

// Operator endpoints: the person playing the translator and the cloud's side of the command channel.
var op = app.MapGroup("/operator");
CloudFile OpFile(string projectId, string fileUri) => Store.Data.projects.FirstOrDefault(p => p.projectId == projectId)?.Files.GetValueOrDefault(fileUri ?? string.Empty);

op.MapGet("/files", (string projectId) => Store.Data.projects.Where(p => projectId == null || p.projectId == projectId).SelectMany(p => p.Files.Values.Select(f => new
{
    p.projectId,
    fileUri = f.Uri,
    fileType = f.Type,
    Store.Count(f).strings,
    Store.Count(f).words,
    locales = f.Locales.Select(l => new { localeId = l.Key, authorized = l.Value.Authorized, translated = l.Value.Translation != null, publishDate = l.Value.Published })
})).ToList());

op.MapGet("/file", (string projectId, string fileUri) =>
    OpFile(projectId, fileUri) is CloudFile f ? Results.Bytes(f.Content) : NoFile(fileUri));

op.MapPost("/translate", async (HttpContext c, string projectId, string fileUri, string locale) =>
{
    var f = OpFile(projectId, fileUri);
    if (f == null || locale == null || !f.Locales.ContainsKey(locale))
        return Error(404, $"File {fileUri} with locale {locale} could not be found in project {projectId}");
    var content = await ReadBody(c.Request);
    lock (Store.Data.projects.First(p => p.projectId == projectId))
        f.Locales[locale] = new LocaleState { Translation = content, Published = DateTime.UtcNow };
    if (string.IsNullOrEmpty(f.CallbackUrl))
        return Results.Json(new { callback = "none" });
    var url = f.CallbackUrl + "&fileUri=" + Uri.EscapeDataString(fileUri) + "&locale=" + Uri.EscapeDataString(locale);
    try
    {
        var response = await http.GetAsync(url);
        return Results.Json(new { callback = url, status = (int)response.StatusCode });
    }
    catch (Exception e)
    {
        return Results.Json(new { callback = url, status = e.Message });
    }
});

op.MapGet("/jobs", (string projectId) => Store.Data.projects.Where(p => projectId == null || p.projectId == projectId)
    .SelectMany(p => p.Jobs.Values.Select(j => new { p.projectId, job = JobJson(p, j), fileUris = j.FileUris.ToList() })).ToList());

op.MapGet("/audit", (string projectId) => Store.Data.projects.Where(p => projectId == null || p.projectId == projectId).SelectMany(p => p.Audit).ToList());

op.MapGet("/logs", () =>
{
    lock (Store.Sync)
        return Store.Logs.ToList();
});

op.MapGet("/connections", () =>
{
    lock (Store.Sync)
        return Store.Sockets.Keys.ToList();
});

op.MapPost("/command", async (string projectId, string cmd, string uri) =>
{
    WebSocket socket;
    lock (Store.Sync)
        socket = Store.Sockets.GetValueOrDefault(projectId ?? string.Empty);
    if (socket == null)
        return Error(404, $"Project {projectId} is not connected");
    var rid = Guid.NewGuid().ToString("N");
    await socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(new { cmd, uri, rid }), WebSocketMessageType.Text, true, default);
    return Results.Json(new { rid });
});

op.MapGet("/uploads", (string rid) =>
{
    lock (Store.Sync)
        return Store.Answers.Where(a => rid == null || a.rid == rid).Select(a => new { a.projectId, a.rid, a.contentType, a.time, length = a.Body.Length, text = a.contentType?.Contains("json") == true ? Encoding.UTF8.GetString(a.Body) : null }).ToList();
});

op.MapGet("/uploads/{rid}", (string rid) =>
{
    lock (Store.Sync)
        return Store.Answers.LastOrDefault(a => a.rid == rid) is Answer a ? Results.Bytes(a.Body, a.contentType ?? "application/octet-stream") : Error(404, $"No upload for rid {rid}");
});

app.Run();
