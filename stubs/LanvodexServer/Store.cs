// Stand-in for the translation cloud's state: users and projects from data.json, the rest in memory.
using System.Net;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace LanvodexServer
{
    public class User
    {
        public string userIdentifier { get; set; }
        public string userSecret { get; set; }
    }

    public class Project
    {
        public string projectId { get; set; }
        public string accountUid { get; set; }
        public string userIdentifier { get; set; }
        public List<string> targetLocales { get; set; }
        public readonly Dictionary<string, Job> Jobs = new Dictionary<string, Job>();
        public readonly Dictionary<string, Batch> Batches = new Dictionary<string, Batch>();
        public readonly Dictionary<string, CloudFile> Files = new Dictionary<string, CloudFile>();
        public readonly List<JsonObject> Audit = new List<JsonObject>();
    }

    public class Data
    {
        public List<User> users { get; set; }
        public List<Project> projects { get; set; }
    }

    public class Job
    {
        public string Uid, Name, Description, DueDate;
        public bool Authorized;
        public readonly HashSet<string> FileUris = new HashSet<string>();
    }

    public class Batch
    {
        public string Uid, JobUid, CallbackUrl;
        public bool Authorize;
        public readonly Dictionary<string, FileBody> Files = new Dictionary<string, FileBody>();
        public readonly Dictionary<string, Project> Targets = new Dictionary<string, Project>();
    }

    public class CloudFile
    {
        public string Uri, Type, CallbackUrl;
        public byte[] Content;
        public readonly Dictionary<string, LocaleState> Locales = new Dictionary<string, LocaleState>();
    }

    public class LocaleState
    {
        public bool Authorized;
        public byte[] Translation;
        public DateTime? Published;
    }

    public class Answer
    {
        public string projectId { get; set; }
        public string rid { get; set; }
        public string contentType { get; set; }
        public DateTime time { get; set; }
        public byte[] Body;
    }

    public record JobBody(string jobName, string description, string dueDate, List<string> targetLocaleIds);
    public record BatchBody(string translationJobUid, bool authorize, string callbackUrl);
    public record FileBody(string fileUri, string fileType, string[] localeIds, bool authorize, string content);
    public record SearchBody(Dictionary<string, string> query, string sort, int limit, int offset);

    public static class Store
    {
        public static readonly object Sync = new object();
        public static Data Data;
        public static readonly Dictionary<string, (string user, DateTime expires)> Tokens = new Dictionary<string, (string, DateTime)>();
        public static readonly List<JsonNode> Logs = new List<JsonNode>();
        public static readonly List<Answer> Answers = new List<Answer>();
        public static readonly Dictionary<string, WebSocket> Sockets = new Dictionary<string, WebSocket>();

        public static void Load(string path)
        {
            Data = JsonSerializer.Deserialize<Data>(File.ReadAllText(path));
        }

        public static string TokenUser(string token)
        {
            lock (Sync)
                return token != null && Tokens.TryGetValue(token, out var t) && t.expires > DateTime.UtcNow ? t.user : null;
        }

        public static Project UserProject(string user, string projectId)
        {
            return Data.projects.FirstOrDefault(p => p.projectId == projectId && p.userIdentifier == user);
        }

        // Strings are the html/txt phrases holding words; a file that is not XML (media) is one string of no words.
        public static (int strings, int words) Count(CloudFile file)
        {
            if (file.Type != "xml")
                return (1, 0);
            var texts = XDocument.Load(new MemoryStream(file.Content)).Descendants()
                .Where(e => e.Name.LocalName == "html" || e.Name.LocalName == "txt")
                .Select(e => WebUtility.HtmlDecode(Regex.Replace(e.Value, "<[^>]*>", " ")).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length)
                .Where(n => n > 0).ToList();
            return (texts.Count, texts.Sum());
        }

        public static bool Translated(CloudFile file)
        {
            return file.Locales.Values.All(l => l.Translation != null);
        }

        public static string JobStatus(Project project, Job job)
        {
            if (!job.Authorized)
                return "AWAITING_AUTHORIZATION";
            var files = job.FileUris.Where(project.Files.ContainsKey).Select(u => project.Files[u]).ToList();
            return files.Count > 0 && files.All(Translated) ? "COMPLETED" : "IN_PROGRESS";
        }

        public static IEnumerable<string> Values(JsonNode record, string key)
        {
            if (key == string.Empty)
                return Texts(record);
            var node = record;
            foreach (var part in key.Split('.'))
                node = (node as JsonObject)?[part];
            if (node is JsonArray array)
                return array.Where(x => x != null).Select(x => x.ToString());
            return node == null ? Enumerable.Empty<string>() : new[] { node.ToString() };
        }

        private static IEnumerable<string> Texts(JsonNode node)
        {
            if (node is JsonObject o)
                return o.SelectMany(p => Texts(p.Value));
            if (node is JsonArray a)
                return a.SelectMany(Texts);
            if (node is JsonValue v && v.GetValueKind() == JsonValueKind.String)
                return new[] { v.GetValue<string>() };
            return Enumerable.Empty<string>();
        }

        public static bool Matches(JsonObject record, Dictionary<string, string> query)
        {
            return query.All(e => e.Key.Split('|').SelectMany(k => Values(record, k)).Any(v => (e.Value ?? string.Empty).Split('|').Any(alt =>
                alt.EndsWith('*') ? v.StartsWith(alt[..^1], StringComparison.OrdinalIgnoreCase) : v.Equals(alt, StringComparison.OrdinalIgnoreCase))));
        }

        public static int Compare(string a, string b)
        {
            if (DateTimeOffset.TryParse(a, out var x) && DateTimeOffset.TryParse(b, out var y))
                return x.CompareTo(y);
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
