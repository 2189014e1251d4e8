/*
 * Tests for the connector's shell commands, queue table, Web API, status and audit applications,
 * and packages, all driven over HTTP. The static Shell class stands in for an editor. Run posts a
 * command and optional field pairs to the Content Editor page and returns the decoded reply. Page
 * and Field read rendered pages, Children scrapes child links, Submit runs a workflow command and
 * waits for pushed queue rows, and Cloud posts JSON to the cloud. The ToolsTests class sits in a
 * collection that never runs beside other collections, because its tests change shared profiles,
 * queue rows and cloud files. Several tests put back what they change, such as the secret, a
 * locale or a moved item.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Lanvodex.Api.Project;
using Lanvodex.Connector.Model;
using Xunit;

namespace Lanvodex.Tests
{
    /// <summary>The shell as editors use it, the site's queue file and the cloud.</summary>
    public static class Shell
    {
        /// <summary>
        /// Ids of fixed items are kept in upper-case braced form, so they compare equal with the
        /// keys that Children returns.
        /// </summary>
        public const string Home = "{1A8C7076-4773-4933-BDC1-8F1BB012CD04}", Bts = "{732BD5B7-FE8C-4675-B24C-1B8F9A720D60}", TestItem = "{8870BA08-43DA-4AFB-B755-C1CC389F65A2}";
        public const string Sample = "{009E39FA-CF49-4253-B162-8049763E7F17}", Module = "/sitecore modules/Shell/Lanvodex.Connector/";

        /// <summary>
        /// The id is escaped so its braces reach the server intact, and la picks the language
        /// version shown.
        /// </summary>
        private static string Editor(string id, string la) => "/sitecore/shell/Applications/Content Editor.aspx?id=" + Uri.EscapeDataString(id) + "&la=" + la;

        public static string Page(string id, string la = "en") => Site.Get(Editor(id, la));

        /// <summary>
        /// fields come as name and value pairs. Run(id, "item:save", "en", "Title", "x") adds
        /// field:Title=x. With an odd count, fields[i + 1] runs past the end of the array.
        /// </summary>
        public static string Run(string id, string message, string la = "en", params string[] fields)
        {
            var form = new NameValueCollection { { "__PARAMETERS", message } };
            for (var i = 0; i < fields.Length; i += 2)
            {
                form.Add("field:" + fields[i], fields[i + 1]);
            }

            // The reply is HTML-decoded so assertions can use plain quotes, angle brackets and
            // line breaks.
            return WebUtility.HtmlDecode(Site.Post(Editor(id, la), form));
        }

        /// <summary>
        /// name goes into the pattern unescaped. The lazy group with Singleline takes text up to
        /// the first &lt;/div&gt;, even across lines. A label that is not found gives an empty
        /// string, because a failed Match has empty groups.
        /// </summary>
        public static string Field(string page, string name) => Regex.Match(page, "<label>" + name + "</label><div>(.*?)</div>", RegexOptions.Singleline).Groups[1].Value;

        /// <summary>
        /// Group 1 is the escaped child id and group 2 the link text. Keys are unescaped and
        /// upper-cased to match the constants. ToDictionary throws if the same id is linked twice
        /// on the page.
        /// </summary>
        public static Dictionary<string, string> Children(string id) => Regex.Matches(Page(id), "id=([^&]+)&amp;la=en\">([^<]*)").Cast<Match>()
            .ToDictionary(m => Uri.UnescapeDataString(m.Groups[1].Value).ToUpperInvariant(), m => m.Groups[2].Value);

        public static string Cloud(string path, string body)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers["Content-Type"] = "application/json";
                // UploadString sends a POST by default, with the UTF-8 body and the JSON content
                // type set above.
                return client.UploadString(Site.Cloud + path, body);
            }
        }

        /// <summary>Submits the item in the sample workflow (its action uploads to "Workflow translations"); its pushed rows: Id|TargetLanguage|FileUri.</summary>
        public static List<string> Submit(string id)
        {
            // The job named in the summary is set up before the workflow command, so the action
            // has a target for its upload.
            Site.Job("Workflow translations");
            // The timestamp is taken before Run, in the text format the query compares with. Only
            // rows this call submits match, and MediaContent=0 leaves media rows out.
            var query = "SELECT Id, TargetLanguage, FileUri FROM TranslationQueue WHERE ItemId='" + id + "' AND Status='Pushed' AND MediaContent=0 AND Submitted>='" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            Run(id, "item:workflow(command={3BD11ED7-15E8-4E35-BAC7-4AD1A506019F})");
            // Polls until exactly two rows match, then runs the query once more to return them. A
            // third matching row would keep the condition false.
            Site.Until(() => Site.Sql(query).Count == 2);
            return Site.Sql(query);
        }

        public static string CloudFiles => Site.Get(Site.Cloud + "/operator/files?projectId=content-project", null);
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running at the same time as any other
    /// collection.
    /// </summary>
    [CollectionDefinition("tools", DisableParallelization = true)]
    public class ToolsCollection
    {
    }

    [Collection("tools")]
    public class ToolsTests
    {
        /// <summary>
        /// Finds the single new child by diffing the child lists from before and after the command.
        /// Single throws if the command adds none or more than one.
        /// </summary>
        private static string Generate()
        {
            var before = Shell.Children(Shell.TestItem).Keys.ToList();
            Shell.Run(Shell.TestItem, "lanvodex:generateitems");
            return Shell.Children(Shell.TestItem).Keys.Except(before).Single();
        }

        private static void Save(string id, string field, string value) => Shell.Run(id, "item:save", "en", field, value);

        [Fact]
        public void TestCommandChecksCredentialsAndLocalesOfTheProfile()
        {
            const string French = "{238BE83B-C677-41C8-B665-0D6C3B2F81D6}";
            // Each broken setting is put back right after its failing check (secret, then locale),
            // so later tests find a working profile.
            Assert.Contains("Connection test succeed. Checked profiles:\nSample Profile(content-project)", Shell.Run(Shell.Sample, "lanvodex:test"));
            Save(Shell.Sample, "Token Secret", "wrong");
            Assert.Contains("Couldn't authenticate user.", Shell.Run(Shell.Sample, "lanvodex:test"));
            Save(Shell.Sample, "Token Secret", "connector-secret");
            Save(French, "Lanvodex Locale", "es-ES");
            Assert.Contains("Target locale \"es-ES\" for profile \"Sample Profile\" is not supported", Shell.Run(Shell.Sample, "lanvodex:test"));
            Save(French, "Lanvodex Locale", "fr-FR");
        }

        [Fact]
        public void ConfigProfileIsCheckedBesideTheItemProfiles() =>
            Assert.Matches("(?s)Sample Profile\\(content-project\\).*Media Library Profile\\(content-project\\)", Shell.Run(Shell.Home, "lanvodex:test"));

        [Fact]
        public void CleanUpRemovesEveryQueueRowAndCloudFile()
        {
            // Submitting first gives cleanup at least one queue row and one cloud file to remove.
            Shell.Submit(Shell.Bts);
            Assert.Contains("alert: All translation data removed.", Shell.Run(Shell.Home, "lanvodex:cleanup"));
            Assert.Empty(Site.Sql("SELECT Id FROM TranslationQueue"));
            Assert.Equal("[]", Shell.CloudFiles);
        }

        [Fact]
        public void DashboardCommandOpensTheDashboard() =>
            Assert.Contains("eval: window.open('https://dashboard.lanvodex.com/', '_blank');", Shell.Run(Shell.Home, "lanvodex:dashboard"));

        [Fact]
        public void StatusAndAuditCommandsOpenTheirApplications()
        {
            Assert.Contains("runApplication: " + Shell.Module + "TranslationStatus.aspx<", Shell.Run(Shell.Home, "lanvodex:status"));
            Assert.Contains("runApplication: " + Shell.Module + "TranslationAudit.aspx<", Shell.Run(Shell.Home, "lanvodex:audit"));
        }

        [Fact]
        public void GenerateItemsBuildsATreeUnderTestOrAlertsWithoutTest()
        {
            var root = Generate();
            var parents = Shell.Children(root);
            Assert.Equal(20, parents.Count);
            Assert.All(parents.Keys, p => Assert.Equal(50, Shell.Children(p).Count));
            var leaf = Shell.Page(Shell.Children(parents.Keys.First()).Keys.First());
            Assert.StartsWith("Who is Lanvodex?", Shell.Field(leaf, "Title"));
            Assert.StartsWith("It all started", Shell.Field(leaf, "Text"));
            // The generated tree is deleted. The test item is then moved under another parent, so
            // the command cannot find the path in the alert. The item is moved back before the
            // assertion, so it is back in place even when the assert fails.
            Shell.Run(root, "item:delete");
            Shell.Run(Shell.TestItem, "item:moveto(target=" + Shell.Bts + ")");
            var alert = Shell.Run(Shell.TestItem, "lanvodex:generateitems");
            Shell.Run(Shell.TestItem, "item:moveto(target=" + Shell.Home + ")");
            Assert.Contains("alert: Item /sitecore/content/Home/Test not found.", alert);
        }

        [Fact]
        public void ItemEventsFollowAQueuedItemAndAuditProfiles()
        {
            var root = Generate();
            var parents = Shell.Children(root);
            var leaf = Shell.Children(parents.Keys.First()).Keys.First();
            // Rows are Id|TargetLanguage|FileUri, so index 2 is the file URI of the first pushed
            // row.
            var fileUri = Shell.Submit(leaf)[0].Split('|')[2];
            Shell.Run(leaf, "item:moveto(target=" + parents.Keys.Last() + ")");
            // After the move, every queue row of the item must have the new parent's name in its
            // Path, while the cloud file stays.
            Assert.All(Site.Sql("SELECT Path FROM TranslationQueue WHERE ItemId='" + leaf + "'"), p => Assert.Contains("/" + parents.Values.Last() + "/", p));
            Assert.Contains(fileUri, Shell.CloudFiles);
            Shell.Run(leaf, "item:delete");
            // Deleting the item marks all of its rows Deleted and takes its file out of the cloud.
            Assert.All(Site.Sql("SELECT Status FROM TranslationQueue WHERE ItemId='" + leaf + "'"), s => Assert.Equal("Deleted", s));
            Assert.DoesNotContain(fileUri, Shell.CloudFiles);
            Shell.Run(root, "item:delete");

            const string Spare = "{5A0D3C61-2B7E-4E0F-9C52-7D1B8E4F6A10}";
            Shell.Run(Spare, "item:save");
            Shell.Run(Spare, "item:delete");
            // Saving and then deleting the spare profile must post both PROFILE_UPDATED and
            // PROFILE_DELETED audit events naming it. They are polled for because they are checked
            // in the cloud log, not locally.
            Site.Until(() => new[] { "UPDATED", "DELETED" }.All(e => Site.Get(Site.Cloud + "/operator/audit", null).Contains("Spare Profile\"},\"actionType\":\"PROFILE_" + e)));
        }

        [Fact]
        public void TranslationStatusAppFiltersSortsPagesAndDownloadsRows()
        {
            var mark = Guid.NewGuid().ToString("N");
            // Each string is spliced into the VALUES template. "b', 'fr-FR" closes the Path
            // literal and supplies TargetLanguage, so the row is ('x', 'en', '/mark/b', 'fr-FR',
            // 'Waiting', 0, 'tools\mark'). Two rows are French and one is German.
            Site.Sql("INSERT INTO TranslationQueue (ItemId, SourceLanguage, Path, TargetLanguage, Status, MediaContent, SubmittedBy) VALUES "
                + string.Join(",", new[] { "b', 'fr-FR", "a', 'fr-FR", "c', 'de-DE" }.Select(r => $"('x', 'en', '/{mark}/{r}', 'Waiting', 0, 'tools\\{mark}')")));
            Assert.Contains("<option value=\"tools\\" + mark + "\">", Site.Get(Shell.Module + "TranslationStatus.aspx", Site.Client));
            // Filters by the mark path, Waiting, fr-FR, content and the submitter (%5C is the
            // backslash), sorted by column 1, one row per page. Each call appends its own start
            // value.
            var query = Shell.Module + "Items.ashx?draw=3&length=1&orderby=1&path=" + mark + "&statuses[]=Waiting&languages[]=fr-FR&contentType[]=Content&submitters[]=tools%5C" + mark + "&start=";
            // recordsTotal is 2 because the German row is filtered out. Under orderby=1, page 0
            // holds /b and page 1 holds /a.
            Assert.Matches("\"draw\":3,\"recordsTotal\":2,.*/b<", Site.Get(query + 0, Site.Client));
            Assert.Contains("/" + mark + "/a<", Site.Get(query + 1, Site.Client));
            // The same query with null returns nothing.
            Assert.Equal(string.Empty, Site.Get(query + 0, null));
            Site.Sql("DELETE FROM TranslationQueue WHERE Path LIKE '/" + mark + "/%'");

            var french = Shell.Submit(Shell.Bts).Single(r => r.Contains("|fr-FR|")).Split('|');
            var fileUri = "fileUri=" + Uri.EscapeDataString(french[2]);
            // The pushed French file is read back from the cloud and posted as its translation,
            // with "Building the site" replaced by the mark. The Title pulled in then becomes the
            // mark.
            Shell.Cloud("/operator/translate?projectId=content-project&locale=fr-FR&" + fileUri, Site.Get(Site.Cloud + "/operator/file?projectId=content-project&" + fileUri, null).Replace("Building the site", mark));
            Func<string> title = () => Shell.Field(Shell.Page(Shell.Bts, "fr-FR"), "Title");
            Site.Until(() => title() == mark);
            // After a local edit, a download with null leaves the edit in place. The same download
            // with Site.Client overwrites it with the cloud text again.
            Shell.Run(Shell.Bts, "item:save", "fr-FR", "Title", "local");
            Site.Get(Shell.Module + "DownloadTranslation.ashx?items=" + french[0], null);
            Assert.Equal("local", title());
            Site.Get(Shell.Module + "DownloadTranslation.ashx?items=" + french[0], Site.Client);
            Assert.Equal(mark, title());
        }

        [Fact]
        public void AuditAppListsOptionsAndPagesTheProfilesCloudEvents()
        {
            Assert.Matches("(?s)<option value=\"Sample Profile\">.*<option value=\"fr-FR\">.*<option value=\"PROFILE_DELETED\">", Site.Get(Shell.Module + "TranslationAudit.aspx", Site.Client));
            Shell.Run(Shell.Sample, "item:save");
            // Two saves make at least two PROFILE_UPDATED events, so start=1 with length=1 has a
            // row to show.
            Shell.Run(Shell.Sample, "item:save");
            // eventType takes a comma list, here PROFILE_UPDATED and LOCK.
            var query = Shell.Module + "AuditApi.ashx?profile=Sample Profile&draw=5&length=1&eventType[]=PROFILE_UPDATED,LOCK&item=/sitecore/system/Modules/Lanvodex Connector/Profiles/Sample&start=";
            var json = string.Empty;
            // json is assigned inside the lambda, so the assertions below see the last answer that
            // was polled.
            Site.Until(() => (json = Site.Get(query + 1, Site.Client)).Contains("Profile updated"));
            Assert.Single(Regex.Matches(json, "Editor.aspx\\?id=" + Regex.Escape(Shell.Sample) + "[^>]+>/sitecore/system/Modules/Lanvodex Connector/Profiles/Sample Profile<"));
            // The doubled backslashes match the JSON-escaped quotes of a hidden span that holds an
            // 8-digit date, a T, a 6-digit time and Z.
            Assert.Matches("\"Profile updated\",\"<span style=\\\\\"display:none\\\\\">\\d{8}T\\d{6}Z<", json);
            Assert.Equal(string.Empty, Site.Get(query + 0, null));
            // A LOCK event is created straight through the API client, with envId read from the
            // Bucket Name field and HTML in its description. The handler must return that HTML
            // encoded.
            var marked = new AuditLog { envId = Shell.Field(Shell.Page("{A0CB8836-6AAD-4A98-A54C-E0A1D29586F6}"), "Bucket Name"), actionType = "LOCK", actionTime = DateTime.UtcNow, description = "<b>moved</b>" };
            marked.clientData.ItemId = Shell.Sample;
            new AuditApiClient<AuditLog>(Site.Auth(), "content-project") { ApiGatewayUrl = Site.Cloud }.Create(marked);
            Assert.Contains("\"&lt;b&gt;moved&lt;/b&gt;\"", Site.Get(Shell.Module + "AuditApi.ashx?profile=Sample Profile&draw=1&length=1&eventType[]=LOCK&start=0", Site.Client));

            const string Cover = "{B70616E7-34D7-4D94-803D-F1F675075E85}";
            Site.Job("Handbook translations");
            Shell.Run(Cover, "item:workflow(command={707CC16B-EAB8-4745-9025-28E9953807CA})");
            // Submitting the media item through its workflow must lead to an UPLOAD event under
            // the media profile, and it is polled for.
            Site.Until(() => Site.Get(Shell.Module + "AuditApi.ashx?profile=Media Library Profile&draw=1&length=1&eventType[]=UPLOAD&start=0", Site.Client).Contains("/sitecore/media library/Images/Handbook-Cover<"));
        }

        [Fact]
        public void ActivityPageShowsTheRecentMessagesOldestFirst()
        {
            var fileUri = Shell.Submit(Shell.Bts)[0].Split('|')[2];
            var page = Site.Get(Shell.Module + "Audit.aspx");
            // The form imitates an ASP.NET AJAX partial postback fired by AuditTimer and reuses
            // the page's __VIEWSTATE. The reply uses the delta format with |updatePanel| segments.
            var tick = Site.Post(Shell.Module + "Audit.aspx", new NameValueCollection
            {
                { "AuditScriptManager", "AuditUpdatePanel|AuditTimer" }, { "__EVENTTARGET", "AuditTimer" }, { "__ASYNCPOST", "true" },
                { "__VIEWSTATE", Regex.Match(page, "__VIEWSTATE\" value=\"([^\"]*)").Groups[1].Value }
            });
            Assert.Contains("|updatePanel|AuditUpdatePanel|", tick);
            // LastIndexOf compares the latest occurrence of each message, in both the full page
            // and the timer reply.
            Assert.All(new[] { page, tick }, text => Assert.True(text.LastIndexOf("Preparing fileUri=\"" + fileUri) < text.LastIndexOf("Uploading \"" + fileUri)));
        }

        [Fact]
        public void WebApiListsCloudJobsToClientUsersWithTheCorsHeader()
        {
            var name = Guid.NewGuid().ToString("N");
            Site.Job(name);
            using (var client = new WebClient())
            {
                // Site.Client is base64-encoded as the Basic credential. WebClient is used here so
                // the response headers can be read.
                client.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Site.Client));
                Assert.Contains("\"jobName\":\"" + name + "\"", client.DownloadString(Site.Url + "/api/translation/Jobs"));
                Assert.Equal("*", client.ResponseHeaders["Access-Control-Allow-Origin"]);
            }

            // With null the jobs list is an empty JSON array.
            Assert.Equal("[]", Site.Get("/api/translation/Jobs", null));
        }

        [Fact]
        public void PackagesCarryTheVersionAndInstallingRunsThePostStep()
        {
            var folder = Path.Combine(Site.WebRoot, "App_Data", "packages");
            var version = ".ver." + FileVersionInfo.GetVersionInfo(Path.Combine(Site.WebRoot, "bin", "Lanvodex.Connector.dll")).FileVersion + ".zip";
            // Old zips are deleted first, so File.Exists proves that Package.aspx built each
            // package just now, named with the connector dll's file version.
            Array.ForEach(Directory.GetFiles(folder, "*.zip"), File.Delete);
            Site.Get(Shell.Module + "Package.aspx");
            Assert.All(new[] { "Lanvodex.Connector", "Lanvodex.Connector.Remote", "Lanvodex.Connector.LinkFieldTranslator", "Lanvodex Development Tools" }, n => Assert.True(File.Exists(Path.Combine(folder, n + version))));
            Assert.Equal("Installed Lanvodex.Connector" + version, Site.Get("/sitecore/admin/InstallPackage.aspx?package=Lanvodex.Connector" + version));
            // After the install both items must be gone, so opening their editor pages throws. The
            // second appends db=core to the la value to read from the core database.
            Assert.Throws<WebException>(() => Shell.Page("{6015695A-EDFA-4D70-8214-E596BF7709A6}"));
            Assert.Throws<WebException>(() => Shell.Page("{A7579D9D-5F02-4BBF-BB8C-871B0D1FA613}", "en&db=core"));
        }
    }
}
