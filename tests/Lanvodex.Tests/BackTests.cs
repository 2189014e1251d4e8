/*
 * Two test classes check how translations come back into the site. BackTests drives the running
 * site and a cloud operator endpoint. Send submits an item through its workflow and polls until
 * the queue rows exist and the cloud file carries this upload. Translate edits that cloud file and
 * posts it back as a locale's translation. RunAgents or Applied then repeat the agents command
 * until a row column or a scraped Content Editor field shows the result. BackRulesTests calls
 * StatusManager and DownloadService directly, using a proxy database that does nothing and a queue
 * that records its failure reason.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Lanvodex.Api.Model;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Transfer;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Profile;
using Lanvodex.Connector.Translation.Status;
using Newtonsoft.Json.Linq;
using Sitecore.Data;
using Sitecore.Data.Items;
using Xunit;

namespace Lanvodex.Tests
{
    /// <summary>
    /// Translations coming back. Items, sent by their workflow's Submit command: the Handbook of back.xml (own profile, no
    /// callback), Getting-Started, Glossary and Glossary/Layout (sample profile). The operator endpoint plays the translator.
    /// A re-sent row keeps its old 100% until its status is checked, so a scheduled run may apply the untranslated file
    /// first (the republished translation is fetched later): the agents are run until the translation is there.
    /// </summary>
    public class BackTests
    {
        /// <summary>
        /// Item IDs. Send gives Tools the Handbook workflow and gives Layout the sample workflow.
        /// </summary>
        private const string Tools = "{09CC23F6-004F-466F-9CE7-8CA3081E8289}", Layout = "{594C9A63-E56D-4D2F-8830-A4460840E5A0}";
        private const string Cover = "{B70616E7-34D7-4D94-803D-F1F675075E85}", CoverFile = "/sitecore/media library/Images/Handbook-Cover_B70616E7_en.png";
        /// <summary>
        /// This is the same workflow command ID that Send uses for a non-sample item, here applied
        /// to the cover media item.
        /// </summary>
        private const string SubmitCover = "item:workflow(command={707CC16B-EAB8-4745-9025-28E9953807CA})";
        /// <summary>
        /// Prefix for the Content Editor page. Field scrapes it, and the saves post to it with an
        /// added "&amp;la=" language.
        /// </summary>
        private const string Editor = "/sitecore/shell/Applications/Content Editor.aspx?id=";

        /// <summary>
        /// Fetches a fresh bearer token on every call by posting the connector credentials to
        /// /auth/authenticate. It then GETs the path when json is null and POSTs json otherwise,
        /// since UploadString defaults to POST.
        /// </summary>
        private static string Api(string path, string json = null)
        {
            var client = new WebClient();
            client.Headers["Content-Type"] = "application/json";
            var token = JObject.Parse(client.UploadString(Site.Cloud + "/auth/authenticate", "{\"userIdentifier\":\"connector-user\",\"userSecret\":\"connector-secret\"}"))["accessToken"];
            client.Headers["Authorization"] = "Bearer " + token;
            client.Headers["Content-Type"] = "application/json";
            return json == null ? client.DownloadString(Site.Cloud + path) : client.UploadString(Site.Cloud + path, json);
        }

        /// <summary>
        /// Opens the connector's SQLite queue file on each call, so every poll sees what the site
        /// has written since. It keeps only text rows (MediaContent = 0) that have a target
        /// language, which is one row per target language of the item.
        /// </summary>
        private static List<DataRow> Rows(string itemId)
        {
            using (var connection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                connection.ConnectionString = "Data Source=" + Path.Combine(Site.WebRoot, "App_Data", "Lanvodex.db") + ";Default Timeout=10";
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "SELECT * FROM TranslationQueue WHERE MediaContent = 0 AND TargetLanguage IS NOT NULL AND ItemId = '" + itemId + "'";
                var table = new DataTable();
                table.Load(command.ExecuteReader());
                return table.Rows.Cast<DataRow>().ToList();
            }
        }

        /// <summary>
        /// Single throws unless exactly one row exists for the language. Values joins the columns
        /// with spaces, so Status Pushed, PercentComplete 0 and WordCount 1 read as "Pushed 0 1".
        /// </summary>
        private static object Value(string itemId, string language, string column) => Rows(itemId).Single(r => (string)r["TargetLanguage"] == language)[column];

        private static string Values(string itemId, string language, params string[] columns) => string.Join(" ", columns.Select(c => Value(itemId, language, c)));

        // Submits the item (a sample item is put in the sample workflow's Draft first); its action uploads it in fr-FR and
        // de-DE. Returns the fileUri once the cloud holds this upload (its phrases carry the item's new updated time).
        private static string Send(string itemId, bool sample = false)
        {
            Site.Job(sample ? "Workflow translations" : "Handbook translations");
            // The format is fixed-width digits, so ordinal string comparison orders these stamps
            // by time. Going back one second keeps an upload stamped within the same second from
            // counting as older.
            var since = DateTime.UtcNow.AddSeconds(-1).ToString("yyyyMMdd'T'HHmmss'Z'");
            if (sample)
            {
                Site.Post(Editor + itemId + "&la=en", new NameValueCollection { { "__PARAMETERS", "item:save" }, { "field:__Workflow", "{C22B22ED-01CF-4029-9386-076432B15316}" }, { "field:__Workflow state", "{3486365F-00C9-4527-9E54-4F66FFA52A20}" } });
            }

            Site.Command(itemId, "item:workflow(command=" + (sample ? "{3BD11ED7-15E8-4E35-BAC7-4AD1A506019F}" : "{707CC16B-EAB8-4745-9025-28E9953807CA}") + ")");
            // Until the cloud has the file, CloudFile returns empty and the regex finds no updated
            // attribute. The empty group then compares below since, so the wait goes on instead of
            // failing.
            Site.Until(() => Rows(itemId).Count == 2 && string.CompareOrdinal(Regex.Match(CloudFile((string)Rows(itemId)[0]["FileUri"]), "updated=\"(\\w+)\"").Groups[1].Value, since) >= 0, "uploaded");
            return (string)Rows(itemId)[0]["FileUri"];
        }

        /// <summary>
        /// Reads the uploaded source text from the operator endpoint. A WebException, such as a
        /// file not there yet, becomes an empty string so callers can keep polling.
        /// </summary>
        private static string CloudFile(string fileUri)
        {
            try
            {
                return Site.Get(Site.Cloud + "/operator/file?projectId=content-project&fileUri=" + Uri.EscapeDataString(fileUri), null);
            }
            catch (WebException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Replacements come in pairs of old and new text, for example "[Tools]" then
        /// "[Werkzeuge]". An odd count throws at i + 1. The edited text is posted as the locale's
        /// translation, and the operator's reply body is returned; one test reads a callback URL
        /// from it.
        /// </summary>
        private static string Translate(string fileUri, string locale, params string[] replacements)
        {
            var text = CloudFile(fileUri);
            for (var i = 0; i < replacements.Length; i += 2)
            {
                text = text.Replace(replacements[i], replacements[i + 1]);
            }

            var url = Site.Cloud + "/operator/translate?projectId=content-project&locale=" + locale + "&fileUri=" + Uri.EscapeDataString(fileUri);
            return Encoding.UTF8.GetString(new WebClient().UploadData(url, Encoding.UTF8.GetBytes(text)));
        }

        private static void Applied(string itemId, string fileUri, string locale)
        {
            // Single requires exactly one published entry for this file and locale. The agents
            // count as done once the row's LastModified equals that publishDate.
            var published = (DateTime)JObject.Parse(Api("/projects/content-project/files/published"))["items"].Single(x => (string)x["fileUri"] == fileUri && (string)x["localeId"] == locale)["publishDate"];
            RunAgents(itemId, () => Value(itemId, locale, "LastModified").Equals(published));
        }

        // Submits the cover and waits for this submission's UPLOAD audit event and for its batch to be executed, so an
        // earlier upload of the cover does not count.
        private static void SubmitCoverAndWaitForItsUpload()
        {
            var since = DateTime.UtcNow;
            Site.Command(Cover, SubmitCover);
            JToken upload = null;
            Site.Until(() => (upload = JArray.Parse(Site.Get(Site.Cloud + "/operator/audit", null)).FirstOrDefault(r => (string)r["actionType"] == "UPLOAD" && (string)r["fileUri"] == CoverFile && (DateTime)r["actionTime"] >= since)) != null
                && Site.Log().Contains("Executed batchUid=" + upload["batchUid"]), "media uploaded");
        }

        /// <summary>
        /// Fails the test unless the command output shows the "Done." alert, so a failed agent run
        /// is never taken as "not applied yet".
        /// </summary>
        private static void RunAgents(string itemId) => Assert.Contains("alert: Done.", Site.Command(itemId, "lanvodex:runagents"));

        /// <summary>
        /// Each poll runs the agents before checking done, so the check always follows at least one
        /// run.
        /// </summary>
        private static void RunAgents(string itemId, Func<bool> done) => Site.Until(() => { RunAgents(itemId); return done(); }, "agents applied " + itemId);

        /// <summary>
        /// Takes the first div after the label, non-greedy, and HTML-decodes it. A label that is
        /// not on the page gives an empty string, because a failed match's group value is empty.
        /// </summary>
        private static string Field(string itemId, string language, string name) => HttpUtility.HtmlDecode(Regex.Match(
            Site.Get(Editor + itemId + "&la=" + language), "<label>" + Regex.Escape(name) + "</label><div>(.*?)</div>").Groups[1].Value);

        /// <summary>
        /// Polls the cloud audit log until an entry matches the action and clientData.Path. It also
        /// matches clientData.Source when one is given.
        /// </summary>
        private static void Audited(string action, string path, string source = null) => Site.Until(() => JArray.Parse(Site.Get(Site.Cloud + "/operator/audit?projectId=content-project", null))
            .Any(r => (string)r["actionType"] == action && (string)r["clientData"]["Path"] == path && (source == null || (string)r["clientData"]["Source"] == source)), action + " of " + path);


        [Fact]
        public void AgentStoresProgressAppliesCompletedRowsAndFetchesRepublishedOnes()
        {
            var uri = Send(Tools);
            RunAgents(Tools);
            // With no translation yet, the agent stores progress only: the fr-FR row stays Pushed
            // at 0%, with a word count of 1.
            Assert.Equal("Pushed 0 1", Values(Tools, "fr-FR", "Status", "PercentComplete", "WordCount"));

            Translate(uri, "de-DE", "[Tools]", "[Werkzeuge]");
            Applied(Tools, uri, "de-DE");
            Assert.Equal("Pulled 100", Values(Tools, "de-DE", "Status", "PercentComplete"));
            Assert.Equal("Werkzeuge", Field(Tools, "de-DE", "Title"));

            // Only the log written after this point is searched, so an earlier download's lines
            // cannot satisfy the last assert.
            var log = Site.Log().Length;
            // Posting a second translation republishes the file with a new publish date, which
            // makes the agent download the already pulled row again.
            Translate(uri, "de-DE", "[Tools]", "[Werkzeugkiste]");
            RunAgents(Tools, () => Field(Tools, "de-DE", "Title") == "Werkzeugkiste");
            Assert.Contains("Item should be downloaded again because published date was changed.", Site.Log().Substring(log));
        }

        [Fact]
        public void CallbackWithItsTokenAppliesThatTranslationAndOtherCallsApplyNothing()
        {
            var glossary = "{9E585AED-D5C2-4481-ACE4-F3F0E317A70F}";
            var uri = Send(glossary, true);
            // The operator's reply carries the callback URL the cloud calls, and that call has
            // already applied fr-FR without any agent run.
            var callback = (string)JObject.Parse(Translate(uri, "fr-FR", "[Glossary]", "[Glossaire]"))["callback"];
            Assert.Equal("Pulled Glossaire", Values(glossary, "fr-FR", "Status") + " " + Field(glossary, "fr-FR", "Title"));

            // Strips the site's base URL and retargets the callback at de-DE. The two calls below
            // then spoil it: one gets a wrong token (prefixed "wrong") and one loses its locale
            // parameter.
            var german = callback.Substring(Site.Url.Length).Replace("locale=fr-FR", "locale=de-DE");
            var before = Values(glossary, "de-DE", "Status", "Applied");
            Site.Get(german.Replace("CallbackToken=", "CallbackToken=wrong"), null);
            Site.Get(german.Replace("&locale=de-DE", string.Empty), null);
            // Neither bad call may change the de-DE row's Status or Applied.
            Assert.Equal(before, Values(glossary, "de-DE", "Status", "Applied"));
            Assert.Contains("Callback parameters missing, fileUri=\"" + uri + "\"", Site.Log());
        }

        [Fact]
        public void DownloadCommandMakesTheTranslatedVersionUnlessTheRowIsLocked()
        {
            var forms = "{81321DC3-9520-48B2-959D-AA6BED38B672}";
            Translate(Send(forms), "de-DE", "[Forms]", "[Formulare]");
            // The download command applies the translation at once, without an agent run.
            Assert.Contains("German (Germany) was downloaded and new version is created", Site.Command(forms, "lanvodex:download(language=de-DE)"));
            // Only the Title phrase was replaced, so the Text field comes back with its English
            // value.
            Assert.Equal("Formulare <p>Fill in every form.</p>", Field(forms, "de-DE", "Title") + " " + Field(forms, "de-DE", "Text"));
            Audited("DOWNLOAD", "/sitecore/content/Handbook/Forms", "Command");

            Site.Command(forms, "lanvodex:lock(language=de-DE)");
            Assert.Contains("German (Germany) could not be downloaded", Site.Command(forms, "lanvodex:download(language=de-DE)"));
            // Leaves the de-DE row unlocked again in the shared queue database.
            Site.Command(forms, "lanvodex:unlock(language=de-DE)");
        }

        [Fact]
        public void LockedRowsAreSkippedByCallbackAndAgentUntilUnlocked()
        {
            var uri = Send(Layout, true);
            Site.Command(Layout, "lanvodex:lock(language=de-DE)");
            Assert.Equal("True", Values(Layout, "de-DE", "Locked"));
            Audited("LOCK", "/sitecore/content/Home/Glossary/Layout");

            // Snapshot of the locked row's Status and Applied, to show that one agent run after
            // translating changes neither.
            var before = Values(Layout, "de-DE", "Status", "Applied");
            Translate(uri, "de-DE", "[Layout]", "[Gestaltung]");
            RunAgents(Layout);
            Assert.Equal(before, Values(Layout, "de-DE", "Status", "Applied"));

            Site.Command(Layout, "lanvodex:unlock(language=de-DE)");
            Audited("UNLOCK", "/sitecore/content/Home/Glossary/Layout");
            // After unlocking, the agents apply the translation that was already waiting in the
            // cloud.
            RunAgents(Layout, () => Field(Layout, "de-DE", "Title") == "Gestaltung");
        }

        [Fact]
        public void CancelAsksAndOnYesDeletesTheRowsAndTheCloudFile()
        {
            var drafts = "{FCF2940C-D732-4BCD-BEE2-3894A7FA3913}";
            var uri = Send(drafts);
            // Without an answer, the cancel command only asks the question.
            Assert.Contains("confirm: Do you want to cancel translation for all languages", Site.Command(drafts, "lanvodex:cancel"));
            Site.Command(drafts, "lanvodex:cancel", "no");
            // Answering no leaves both rows Pushed.
            Assert.Equal("Pushed Pushed", string.Join(" ", Rows(drafts).Select(r => r["Status"])));

            Site.Command(drafts, "lanvodex:cancel", "yes");
            // Answering yes keeps the rows but marks them Deleted, and removes the file from the
            // content project.
            Assert.Equal("Deleted Deleted", string.Join(" ", Rows(drafts).Select(r => r["Status"])));
            Assert.DoesNotContain(uri, Site.Get(Site.Cloud + "/operator/files?projectId=content-project", null));
            Audited("CANCEL", "/sitecore/content/Handbook/Drafts");

            // The cover is a media item, so its file sits in the media project. Waiting for this
            // submission's own upload ensures cancel removes a file that is really there.
            SubmitCoverAndWaitForItsUpload();
            Site.Command(Cover, "lanvodex:cancel", "yes");
            Assert.DoesNotContain(CoverFile, Site.Get(Site.Cloud + "/operator/files?projectId=media-project", null));
        }

        [Fact]
        public void PreviewOpensBothVersionsOnceTheTranslationIsThere()
        {
            var item = "{7D601877-210F-4D4E-A44C-7F6C7A44477E}";
            // An item with no presentation is refused before any translation check.
            Assert.Contains("because the item has no presentation assigned.", Site.Command("{732BD5B7-FE8C-4675-B24C-1B8F9A720D60}", "lanvodex:preview(language=fr-FR)"));
            var uri = Send(item, true);
            Assert.Contains("alert: The item translation is not yet ready.", Site.Command(item, "lanvodex:preview(language=de-DE)"));

            Translate(uri, "fr-FR", "[Getting started]", "[Pour commencer]");
            // Pulls the preview URL out of the window.open call in the decoded command output.
            // Both lid and rid name the item itself, with English on the left and French on the
            // right.
            var url = Regex.Match(HttpUtility.HtmlDecode(Site.Command(item, "lanvodex:preview(language=fr-FR)")), "window.open\\('([^']+)'").Groups[1].Value;
            Assert.Equal("/sitecore%20modules/shell/Lanvodex.Connector/PreviewTranslation.aspx?lid=" + item + "&rid=" + item + "&llang=en&rlang=fr-FR", url);
            var page = HttpUtility.HtmlDecode(Site.Get(url));
            // Shared part of both frame tags. They differ only in sc_lang and in their "left" or
            // "right" name.
            var frame = " style=\"width: 100%;\" src=\"" + Site.Url + "/?sc_itemid=" + HttpUtility.UrlEncode(item) + "&sc_lang=";
            Assert.Contains("<h1>French (France)</h1>", page);
            Assert.Contains("\"left\"" + frame + "en&sc_mode=preview\"", page);
            Assert.Contains("\"right\"" + frame + "fr-FR&sc_mode=preview\"", page);
        }

        [Fact]
        public void StatusHandlerAnswersCompletionAndWordCountFromTheCloud()
        {
            var holidays = "{EB525E6B-DB7B-4F21-AC57-776E417B7841}";
            var status = "/sitecore modules/Shell/Lanvodex.Connector/Status.ashx?itemId=" + HttpUtility.UrlEncode(holidays) + "&targetLanguage=de-DE";
            var uri = Send(holidays);
            // Before any translation, the handler reports 0 complete. After the de-DE translation
            // it reports 100, and the word count stays 0 in both answers.
            Assert.Equal("{\"complete\": 0, \"wordCount\": 0}", Site.Get(status));
            Translate(uri, "de-DE", "[Holidays]", "[Urlaub]");
            Assert.Equal("{\"complete\": 100, \"wordCount\": 0}", Site.Get(status));
        }

        [Fact]
        public void LinkTextAndTitleComeBackIntoTheLinkAndNeverAsFields()
        {
            var contacts = "{AB1524A8-78F5-4192-9713-FA5E53F2FCBF}";
            // Saves a General Link whose text and title are translatable attributes, while
            // linktype and id must come back unchanged.
            Site.Post(Editor + contacts + "&la=en", new NameValueCollection { { "__PARAMETERS", "item:save" }, { "field:General Link", "<link text=\"Call us\" title=\"Our phone lines\" linktype=\"internal\" id=\"" + Tools + "\" />" } });
            var uri = Send(contacts);
            Translate(uri, "de-DE", "[Call us]", "[Rufen Sie uns an]", "[Our phone lines]", "[Unsere Telefonnummern]");
            var link = "<link text=\"Rufen Sie uns an\" title=\"Unsere Telefonnummern\" linktype=\"internal\" id=\"" + Tools + "\" />";
            // The translated text and title are written back into the link XML, and its other
            // attributes stay as they were.
            RunAgents(contacts, () => Field(contacts, "de-DE", "General Link") == link);

            Site.Configure();
            // Imports the cloud file for de-DE and expects exactly these two field IDs. The link's
            // text and title do not appear as fields of their own. Sorting makes the comparison
            // independent of the importer's order.
            var fields = new XmlImporter(CloudFile(uri)).GetFieldValues("de-DE");
            Assert.Equal(new[] { "{06C47D2B-8DEB-466B-86CD-D7643E4F5AC5}", "{B6160448-171E-47EB-87B3-6E0CDFC40419}" }, fields.Keys.OrderBy(k => k));
        }

        [Fact]
        public void TargetPathTranslationGoesToTheMirroredItemInTheTargetState()
        {
            var safety = "{0DA5BF1E-1B92-452A-958C-B92A08F3164E}";
            var uri = Send(safety);
            Translate(uri, "fr-FR", "[Safety rules]", "[Consignes]");
            Applied(safety, uri, "fr-FR");
            // The preview command's rid names the mirrored item under the target path, not the
            // submitted one.
            var target = Regex.Match(Site.Command(safety, "lanvodex:preview(language=fr-FR)"), "rid=(\\{[^}]+\\})").Groups[1].Value;
            Assert.Contains("<h1>/sitecore/content/Manuel/Chapters/Safety</h1>", Site.Get(Editor + target + "&la=fr-FR"));
            // The mirrored item gets the translated Title and is put in the target workflow state.
            Assert.Equal("Consignes {0728CEB2-4C14-4F4C-84F5-BE7CBDA80595}", Field(target, "fr-FR", "Title") + " " + Field(target, "fr-FR", "__Workflow state"));
            // Submitting the mirrored item's own workflow action finds no profile for its path, so
            // that action is cancelled.
            Assert.Contains("Workflow Action translation cancelled as there is no suitable profile: itemPath=\"/sitecore/content/Manuel/Chapters/Safety\"", Site.Log());
        }

        [Fact]
        public void TranslatedMediaIsWrittenIntoTheTargetLanguageVersion()
        {
            // Query string for the cover file in the media project. The locale is appended when
            // the translation is posted.
            var file = "?projectId=media-project&fileUri=" + Uri.EscapeDataString(CoverFile);
            Site.Job("Handbook translations");
            SubmitCoverAndWaitForItsUpload();

            // A new GUID makes the content unique, so a blob left by an earlier run cannot satisfy
            // the wait.
            var bytes = Encoding.UTF8.GetBytes("translated cover " + Guid.NewGuid());
            new WebClient().UploadData(Site.Cloud + "/operator/translate" + file + "&locale=fr-FR", bytes);
            // The fr-FR version's Blob field is shown as base64, so it must equal the base64 of
            // the posted bytes.
            RunAgents(Cover, () => Field(Cover, "fr-FR", "Blob") == Convert.ToBase64String(bytes));
        }

        [Fact]
        public void CheckRetranslatedPushesOnlyRowsPublishedAfterTheirLastDownload()
        {
            var policies = "{6C0D3F2A-5B1E-4F7D-9A63-2E8B4C71D950}";
            var uri = Send(policies);
            Translate(uri, "de-DE", "[Policies]", "[Regeln]");
            Applied(policies, uri, "de-DE");
            Site.Command(policies, "lanvodex:lock(language=de-DE)");
            // While the row is locked and nothing new is published, the agent leaves it Pulled.
            RunAgents(policies);
            Assert.Equal("Pulled", Values(policies, "de-DE", "Status"));

            Translate(uri, "de-DE", "[Policies]", "[Richtlinien]");
            // The republished translation is newer than the row's last download, so the check puts
            // the row back to Pushed even though it is locked.
            RunAgents(policies);
            Assert.Equal("Pushed", Values(policies, "de-DE", "Status"));
            Site.Command(policies, "lanvodex:unlock(language=de-DE)");
        }
    }

    public class BackRulesTests
    {
        /// <summary>
        /// A transparent proxy for IDatabase that answers every call with a boxed 0 and no out
        /// arguments. The queue can then be built without a real database.
        /// </summary>
        private class Nothing : RealProxy
        {
            public Nothing() : base(typeof(IDatabase))
            {
            }

            public override IMessage Invoke(IMessage message) => new ReturnMessage(0, null, 0, null, (IMethodCallMessage)message);
        }

        /// <summary>
        /// A queue over that proxy that stores a failure reason in Failed instead of running the
        /// base Fail.
        /// </summary>
        private class Queue : TranslationQueue
        {
            public string Failed;

            public Queue() : base((IDatabase)new Nothing().GetTransparentProxy())
            {
            }

            public override void Fail(QueuedItem queuedItem, string reason) => this.Failed = reason;
        }

        private class Profiles : ProfileService
        {
            /// <summary>
            /// Every item gets the profile with the right secret, which maps only fr-FR.
            /// </summary>
            public override TranslationProfile GetProfile(Item item) => Profile("connector-secret");
        }

        /// <summary>
        /// The secret is a parameter so a test can build a profile whose authentication fails.
        /// </summary>
        private static TranslationProfile Profile(string secret) => new TranslationProfile
        {
            ApiUrl = Site.Cloud, UserIdentifier = "connector-user", TokenSecret = secret, ProjectId = "content-project", Locales = new[] { new Locale { Name = "fr-FR", LanvodexLocale = "fr-FR" } }
        };

        [Fact]
        public void PercentCompleteIsCompletedOverCompletedAndWaitingStrings()
        {
            Func<int, int, int, int, int> percent = (total, excluded, authorized, completed) => new StatusManager(null, null).GetPercentComplete(
                new FileStatusItem { totalStringCount = total, excludedStringCount = excluded, authorizedStringCount = authorized, completedStringCount = completed });
            // The cases are: 4 strings with none done gives 0, all 4 excluded gives 100, 4
            // authorized and none completed gives 0, 3 completed with 1 authorized gives 75, and
            // all 4 completed gives 100.
            Assert.Equal(new[] { 0, 100, 0, 75, 100 }, new[] { percent(4, 0, 0, 0), percent(4, 4, 0, 0), percent(4, 0, 4, 0), percent(4, 0, 1, 3), percent(4, 0, 0, 4) });
        }

        [Fact]
        public void OnlyAFileTheCloudNoLongerHasMarksTheRowFailed()
        {
            Site.Configure();
            // A random name guarantees that the cloud has no such file.
            var item = new QueuedItem { FileUri = "/sitecore/content/Missing_" + Guid.NewGuid().ToString("N") + "_en.xml", TargetLanguage = "fr-FR" };
            var missing = new Queue();
            Assert.Equal(0, new StatusManager(missing, null).QueryStatus(item, Profile("connector-secret")).completedStringCount);
            Assert.Equal("File " + item.FileUri + " could not be found in Lanvodex", missing.Failed);

            var unauthorized = new Queue();
            new StatusManager(unauthorized, null).QueryStatus(item, Profile("wrong-secret"));
            // With the wrong secret the query cannot authenticate, and that failure does not mark
            // the row failed.
            Assert.Null(unauthorized.Failed);
        }

        [Fact]
        public void DownloadRefusesALocaleTheProfileLacks()
        {
            Site.Configure();
            var id = new ID(Guid.NewGuid()).ToString();
            var file = Path.GetTempFileName();
            // Writes a one-item file with a fresh random ID and loads it into master, so
            // DownloadItem finds a real item.
            File.WriteAllText(file, "<items><item id=\"" + id + "\" name=\"Rules\" template=\"" + id + "\" /></items>");
            ItemFiles.Load(Database.GetDatabase("master"), file);

            var item = new QueuedItem { ItemId = id, SourceLanguage = "en", TargetLanguage = "es-ES", FileUri = "/Rules.xml" };
            // The target es-ES has no mapping in the fr-FR-only profile, so the download is
            // refused.
            Assert.False(new DownloadService(Database.GetDatabase("master"), new Profiles(), new Queue()).DownloadItem(item, false));
            // The profile here sets no name, which is why the logged line reads Profile="".
            Assert.Contains(Sitecore.Diagnostics.Log.Lines, line => line.Contains(id + "\". Profile=\"\" does not contain locale mapping for targetLanguage=\"es-ES\""));
        }
    }
}
