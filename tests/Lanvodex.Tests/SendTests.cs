/*
 * Integration tests for sending items to translation through the Content Editor command, the send
 * wizard dialog and workflow actions. Each test acts on the site and then polls for the outcome in
 * the site's TranslationQueue rows and in the cloud's jobs, files and audit lists. Wizard drives
 * the dialog by posting back each rendered form with the changes given; Rows reads only the queue
 * rows submitted since a timestamp taken by Now; Until polls a getter until it returns a
 * non-default value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Lanvodex.Api.Authentication;
using Lanvodex.Api.Job;
using Lanvodex.Api.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lanvodex.Tests
{
    public class SendTests
    {
        private const string Home = "{1A8C7076-4773-4933-BDC1-8F1BB012CD04}";
        private const string Send = "{6B48356F-B7B2-4F67-B4FA-95544984669C}";
        private const string PartA = "{5D3E662A-A320-442E-8622-2181DD0BE1D6}";
        private const string PartB = "{5FE431B5-45B1-4BDC-B608-8B85059598D3}";
        private const string Related = "{02E89D4E-2035-44DC-A88B-1BAB8E926404}";
        private const string Flow = "{57E8F959-C95A-4A1D-BF95-2271C58CA4CB}";
        private const string Media = "{FD0E6FFC-10DB-45A8-A18D-3857132F4159}";
        /// <summary>
        /// The workflow command message that submits an item, the way the ribbon button does.
        /// </summary>
        private const string Submit = "item:workflow(command={3BD11ED7-15E8-4E35-BAC7-4AD1A506019F})";
        private const string WorkflowJob = "Workflow translations";

        [Fact]
        public void SendCommandOpensTheDialogAndItsAnswerReloadsTheItem()
        {
            // Without a result the command opens the send dialog; answered with "yes", it reloads
            // the item.
            Assert.Contains("showModalDialog: /sitecore/shell/default.aspx?xmlcontrol=SendToTranslation&amp;itemID=%7b6B48356F", Site.Command(Send, "lanvodex:send"));
            Assert.Contains("message: item:load(id=" + Send + ",language=en,version=1)", Site.Command(Send, "lanvodex:send", "yes"));
        }

        [Fact]
        public void WizardSendsSubitemsAndLinkedItemsButNotExcludedOnesToANewJobThenToThatJobAgain()
        {
            // Rows written after this moment belong to this test.
            var since = Now();
            var name = "Send " + Guid.NewGuid().ToString("N");
            var wizard = new Wizard(Send);
            wizard.Next();
            // After the first page, the second asks for subitems and items linked through the link
            // database.
            wizard.Next("TranslateSubitems=1", "RelatedItems=LinkDB");
            // Drops PartB from the picked items, since "-" removes the field whose value is that
            // id.
            wizard.Next("-" + PartB);
            // Checks every target language box (tl_), names a new job and authorizes it; an empty
            // result means no alert was shown.
            Assert.Empty(wizard.Next("+tl_", "JobName=" + name, "JobDescription=new", "AuthorizeJob=1"));
            Assert.Equal("StatusPage", wizard.Page);
            foreach (var item in new[] { Send, PartA, Related })
            {
                // Each of the three items needs one pushed row per target language, submitted by
                // admin.
                Until(() => Rows(item, since) == "de-DE Pushed sitecore\\admin|fr-FR Pushed sitecore\\admin");
            }

            var job = Until(() => Cloud("jobs").SingleOrDefault(j => (string)j["job"]["jobName"] == name && (string)j["job"]["jobStatus"] == "IN_PROGRESS"));
            // Each file uri is cut to the name and id before "_en.xml" and sorted ordinally;
            // PartB, dropped above, must be missing.
            Assert.Equal(new[] { "Part A_5D3E662A", "Send-Related_02E89D4E", "Send_6B48356F" }, job["fileUris"].Select(f => Regex.Match((string)f, "[^/]+(?=_en.xml)").Value).OrderBy(f => f, StringComparer.Ordinal));
            var file = Cloud("files?projectId=content-project").Single(f => (string)f["fileUri"] == "/sitecore/content/Home/Send-Related_02E89D4E_en.xml");
            Assert.Equal("de-DE True,fr-FR True", string.Join(",", file["locales"].Select(l => l["localeId"] + " " + l["authorized"]).OrderBy(l => l)));
            // One audited upload for each of the three files.
            Until(() => Uploads(name).Count() == 3);

            wizard = new Wizard(Send);
            wizard.Next();
            wizard.Next("-TranslateSubitems");
            wizard.Next();
            // The existing job's option value is read from the rendered select, because it carries
            // a prefix before the job name.
            var option = Regex.Match(wizard.Html, "<option value=\"(\\w+\\|" + name + ")\"").Groups[1].Value;
            // The change postback must load the job's stored description "new" into the textarea.
            wizard.Post("ExistingJobs_OnChange", "ExistingJobs=" + option);
            Assert.Contains(">new</textarea>", wizard.Html);
            // Sends only the item, to the existing job, with a new description, all existing-job
            // language boxes (etl_) checked and de-DE dropped.
            Assert.Empty(wizard.Next("Tabs=1", "ExistingJobs=" + option, "ExistingJobDescription=again", "+etl_", "-de-DE"));
            // The second send adds one upload whose targets are only fr-FR.
            Until(() => Uploads(name).Count(a => a["targetLocaleIds"].ToString(Newtonsoft.Json.Formatting.None) == "[\"fr-FR\"]") == 1);
            Assert.Equal("again", (string)Cloud("jobs").Single(j => (string)j["job"]["jobName"] == name)["job"]["description"]);
        }

        [Fact]
        public void WizardRefusesTheRootNoItemNoLanguageEmptyOrUsedJobNameAndPastDueDate()
        {
            var root = new Wizard("{DFD7A1D3-2989-4865-81E8-6AEAF8A40BE6}");
            root.Next();
            // The wizard opened on this item alerts at once and stays on the options page.
            Assert.Equal(new[] { "This dialog may only be called from Content or Page Editor." }, root.Next());
            Assert.Equal("OptionsPage", root.Page);
            var none = new Wizard("{16C1BAFC-0879-49BA-9E65-95DDC62AB312}");
            none.Next();
            Assert.Equal(new[] { "Create a settings profile for item translating." }, none.Next());

            // A job of this name must exist for the "already used" check below.
            Site.Job(WorkflowJob);
            var wizard = new Wizard(Send);
            wizard.Next();
            wizard.Next();
            // "-si_" unchecks every item box, so the summary page refuses to go on.
            Assert.Equal(new[] { "You must pick at least one item." }, wizard.Next("-si_"));
            Assert.Equal("SummaryPage", wizard.Page);
            wizard.Next("+si_");
            // The language boxes are not checked on the page, so each later call checks them again
            // with "+tl_" while testing one more field.
            Assert.Equal(new[] { "You must pick at least one target language." }, wizard.Next("JobName=x"));
            Assert.Equal(new[] { "Job name is empty." }, wizard.Next("+tl_", "JobName="));
            Assert.Equal(new[] { "Job name is already used." }, wizard.Next("+tl_", "JobName=" + WorkflowJob));
            // A due date in 2000 is in the past.
            Assert.Equal(new[] { "Due date is invalid." }, wizard.Next("+tl_", "JobName=x", "JobDueDate=20000101T000000"));
            Assert.Equal("JobPage", wizard.Page);
        }

        [Fact]
        public void RelatedItemModesPickSubitemsLinkedItemsDataSourcesAndTheirChildren()
        {
            var wizard = new Wizard(Send);
            wizard.Next();
            // Trace: with neither subitems nor related items only the item itself is picked;
            // subitems add Part A and Part B; LinkDB adds the linked Send-Related.
            Assert.Equal("Send", Picked(wizard, "-TranslateSubitems", "RelatedItems=None"));
            Assert.Equal("Send,Send/Part A,Send/Part B", Picked(wizard, "TranslateSubitems=1", "RelatedItems=None"));
            Assert.Equal("Send,Send-Related", Picked(wizard, "-TranslateSubitems", "RelatedItems=LinkDB"));
            wizard = new Wizard("{51FE6B9F-7A11-4EE8-AA2B-01BF296BFDEA}");
            wizard.Next();
            // Subitems and linked items are picked together for this item.
            Assert.Equal("About-Launch-Sitecore,About-Launch-Sitecore/Getting-Started,About-Launch-Sitecore/Building-the-Site", Picked(wizard, "TranslateSubitems=1", "RelatedItems=LinkDB"));
            wizard = new Wizard(Home);
            wizard.Next();
            // Home's own path shows as an empty label, hence the leading comma.
            Assert.Equal(",Glossary", Picked(wizard, "-TranslateSubitems", "RelatedItems=DataSource"));
            Assert.Equal(",Glossary,Glossary/Layout", Picked(wizard, "-TranslateSubitems", "RelatedItems=DataSourceWithChild"));
        }

        [Fact]
        public void WorkflowSubmitSendsTheItemInTheActionsLanguagesToItsJob()
        {
            Site.Job(WorkflowJob);
            var since = Now();
            Site.Command(Flow, Submit);
            // Both action languages must be pushed, by any user.
            Until(() => Regex.IsMatch(Rows(Flow, since), "^de-DE Pushed [^|]+\\|fr-FR Pushed [^|]+$"));
            // The workflow job must list the item's file.
            Assert.Contains(Cloud("jobs"), j => (string)j["job"]["jobName"] == WorkflowJob && j["fileUris"].Any(f => (string)f == "/sitecore/content/Home/Send-Flow_57E8F959_en.xml"));
        }

        [Fact]
        public void ExportedFileHoldsLinkTextAndTitleAsPhrasesAndLeavesOutExcludedFields()
        {
            Site.Job(WorkflowJob);
            var since = Now();
            Site.Command(Flow, Submit);
            // Waits until the item's fr-FR push is queued before reading the exported file.
            Until(() => Rows(Flow, since).Contains("fr-FR Pushed"));
            var file = Site.Get(Site.Cloud + "/operator/file?projectId=content-project&fileUri=" + Uri.EscapeDataString("/sitecore/content/Home/Send-Flow_57E8F959_en.xml"), null);
            // Title is plain text and Text is HTML; the Link field is split into its #text and
            // #title parts, each a phrase of its own.
            foreach (var phrase in new[] { "=\"Title\"[^>]*>\\s*<txt><!\\[CDATA\\[Flow page", "=\"Text\"[^>]*>\\s*<html><!\\[CDATA\\[<p>Sent", "=\"Link\"[^>]*>\\s*<html>",
                "#text\" fieldname=\"Link#text\"[^>]*>\\s*<txt><!\\[CDATA\\[Flow link\\]", "#title\" fieldname=\"Link#title\"[^>]*>\\s*<txt><!\\[CDATA\\[Flow link title\\]" })
            {
                Assert.Matches(phrase, file);
            }

            // A CDATA end inside the script is split across two CDATA sections, so the XML stays
            // well formed.
            Assert.Contains("go(); //]]]]><![CDATA[></script>]]>", file);
            // Excluded fields and fields whose names start with __Workflow are left out.
            Assert.DoesNotMatch("Flow notes|Flow summary|__Workflow", file);
        }

        [Fact]
        public void MediaItemGetsItsOwnRowAndIsUploadedToTheMediaProject()
        {
            // Runs the media item's wizard to the job page and checks every language but the one
            // given, under a new job name.
            Func<string, string[]> sendWithout = language =>
            {
                var wizard = new Wizard(Media);
                wizard.Next();
                wizard.Next();
                wizard.Next();
                return wizard.Next("+tl_", "-" + language, "JobName=Media " + Guid.NewGuid().ToString("N"), "AuthorizeJob=1");
            };
            var since = Now();
            Assert.Empty(sendWithout("de-DE"));
            // The media item gets its own .png row, marked as media content.
            Until(() => Rows(Media, since, "MediaContent=1 AND FileUri LIKE '%_en.png'") == "fr-FR Pushed sitecore\\admin");
            // The media file lands in the media project with fr-FR among its locales.
            Assert.Contains(Cloud("files?projectId=media-project"), f => ((string)f["fileUri"]).EndsWith("Facebook_FD0E6FFC_en.png") && f["locales"].Any(l => (string)l["localeId"] == "fr-FR"));

            since = Now();
            Assert.Empty(sendWithout("fr-FR"));
            // With fr-FR left out, the item's de-DE xml row ends up as Pulled.
            Until(() => Rows(Media, since, "MediaContent=0 AND TargetLanguage='de-DE' AND FileUri LIKE '%_en.xml'") == "de-DE Pulled sitecore\\admin");
        }

        private static string Picked(Wizard wizard, params string[] options)
        {
            wizard.Next(options);
            // Reads the picked item labels and strips the "/sitecore/content/Home" prefix with its
            // optional slash.
            var paths = Regex.Matches(wizard.Html, "<label for=\"si_\\w+\"[^>]*>/sitecore/content/Home/?([^<]*)</label>").Cast<Match>().Select(m => m.Groups[1].Value);
            // Going back leaves the wizard on the options page, so the next call can pick again.
            wizard.Post("back");
            return string.Join(",", paths);
        }

        /// <summary>
        /// One second back, so rows submitted in the same second as the action still count; the
        /// format compares as text with the Submitted column.
        /// </summary>
        private static string Now() => DateTime.UtcNow.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// Joins rows sorted by language as "language status user" separated by "|"; only rows with
        /// a revision count, and with no rows the aggregate's null reads as an empty string.
        /// </summary>
        private static string Rows(string itemId, string since, string where = "MediaContent=0") => Site.Sql(
            "SELECT group_concat(TargetLanguage || ' ' || Status || ' ' || SubmittedBy, '|') FROM (SELECT * FROM TranslationQueue WHERE ItemId='" + itemId +
            "' AND Submitted >= '" + since + "' AND Revision <> '' AND " + where + " ORDER BY TargetLanguage)").Single();

        /// <summary>
        /// Parses a list from the cloud's operator endpoint as a JSON array.
        /// </summary>
        private static JArray Cloud(string what) => JArray.Parse(Site.Get(Site.Cloud + "/operator/" + what, null));

        /// <summary>
        /// The audited UPLOAD actions for the job name.
        /// </summary>
        private static IEnumerable<JToken> Uploads(string job) => Cloud("audit").Where(a => (string)a["actionType"] == "UPLOAD" && (string)a["translationJobName"] == job);

        /// <summary>
        /// Polls up to 180 times at half-second steps, about 90 seconds, until the value is no
        /// longer default; false and null both count as not yet.
        /// </summary>
        private static T Until<T>(Func<T> get)
        {
            var value = get();
            for (var i = 0; i < 180 && Equals(value, default(T)); i++)
            {
                Thread.Sleep(500);
                value = get();
            }

            Assert.NotEqual(default(T), value);
            return value;
        }

        /// <summary>
        /// Plays the browser on the Sheer wizard: posts back every field of the page as rendered, with the given changes
        /// ("name=value" sets, "-x" drops the fields named x... or of value x, "+x" checks the boxes named x...); selects are
        /// posted only when a change names them.
        /// </summary>
        private class Wizard
        {
            private readonly string url;

            public Wizard(string itemId)
            {
                this.url = "/sitecore/shell/default.aspx?xmlcontrol=SendToTranslation&itemID=" + Uri.EscapeDataString(itemId) + "&sourceLanguage=en";
                this.Html = Site.Get(this.url);
            }

            public string Html { get; private set; }

            /// <summary>
            /// The id of the first element in the page div, naming the wizard page shown.
            /// </summary>
            public string Page => Regex.Match(this.Html, "<div class=\"page\"><div id=\"(\\w+)\"").Groups[1].Value;

            public string[] Next(params string[] changes) => this.Post("next", changes);

            public string[] Post(string name, params string[] changes)
            {
                var form = new NameValueCollection { { "event", name } };
                foreach (Match input in Regex.Matches(this.Html, "<input ([^>]*)>"))
                {
                    // The attributes of one input, with HTML entities decoded from the values.
                    var a = Regex.Matches(input.Groups[1].Value, "(\\w+)=\"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
                    // Any typed input that is not hidden counts as a box; inputs without a type
                    // are always posted.
                    var box = a.ContainsKey("type") && a["type"] != "hidden";
                    // A box is posted only when it is checked or a "+" change names it by prefix.
                    if (a.ContainsKey("name") && (!box || a.ContainsKey("checked") || changes.Any(c => c[0] == '+' && a["name"].StartsWith(c.Substring(1)))))
                    {
                        form[a["name"]] = a.ContainsKey("value") ? a["value"] : string.Empty;
                    }
                }

                // Textareas are always posted with their decoded text.
                foreach (Match text in Regex.Matches(this.Html, "<textarea [^>]*name=\"(\\w+)\">([^<]*)</textarea>"))
                {
                    form[text.Groups[1].Value] = WebUtility.HtmlDecode(text.Groups[2].Value);
                }

                foreach (var change in changes)
                {
                    // Splits at the first "=" only, so values may contain "=".
                    var pair = change.Split(new[] { '=' }, 2);
                    if (pair.Length == 2)
                    {
                        form[pair[0]] = pair[1];
                    }
                    else if (change[0] == '-')
                    {
                        // "-x" removes the fields whose names start with x or whose value equals
                        // x; for example, "-de-DE" drops that language box.
                        form.AllKeys.Where(k => k.StartsWith(change.Substring(1)) || form[k] == change.Substring(1)).ToList().ForEach(form.Remove);
                    }
                }

                this.Html = Site.Post(this.url, form);
                // Returns the alerts in the new page; an empty array means the step passed.
                return Regex.Matches(this.Html, "<div class=\"command\">alert: (.*?)</div>").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
            }
        }
    }
}
