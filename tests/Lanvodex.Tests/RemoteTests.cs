/*
 * Integration tests for the remote command channel, run against the started site and cloud over
 * HTTP, SQL on the site's queue database and the site log. They cover the channel's connect,
 * disconnect and reconnect cycle, the getHtml and getResource answers the connector uploads, and
 * which Content Editor commands appear. Commands go in through Send, which waits for the project's
 * connection, posts to the cloud's operator endpoint and returns a request id (rid); Upload and
 * Uploads then poll the cloud for what the connector uploaded under that rid. Tests that change
 * settings fields or TranslationQueue rows put them back in finally blocks, so the next test
 * starts from the same state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Lanvodex.Api.Authentication;
using Lanvodex.Api.Job;
using Lanvodex.Api.Model;
using Lanvodex.Cms.Sdk;
using Lanvodex.Cms.Sdk.Command;
using Lanvodex.Connector.Remote.Content;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lanvodex.Tests
{
    public class RemoteTests
    {
        private const string Home = "{1A8C7076-4773-4933-BDC1-8F1BB012CD04}";
        private const string RemoteSettings = "{7052EE10-4C3F-427A-B342-09E8C02DA0B9}";
        private const string RemotePage = "{74BA0201-B096-4B83-81C4-C2DAB15ADED6}";
        /// <summary>
        /// An SQL IN list of RemotePage and two more item ids; the cleanup DELETEs use it to drop
        /// the queue rows these tests add for those items.
        /// </summary>
        private const string RemoteItems = "('" + RemotePage + "','{381A48A0-D976-490E-B39B-0402C1A4874E}','{C2A95C89-6A5A-46E5-9E3D-F6D5D594FEDD}')";

        [Fact]
        public void ChannelOpensAtStartClosesOnDisconnectAndReopensBeforeAnUpload()
        {
            // The start-up connection is read from the whole log, so this holds only if the site
            // logged it at some point since it started.
            Assert.Contains("Websocket connected projectId=content-project", Site.Log());
            // The cloud must list the project before the status shown on Home's editor page is
            // expected to read Connected.
            WaitFor(() => Connected("content-project"));
            Assert.Equal("Connected", Status());
            Assert.Contains("alert: Disconnected!", Site.Command(Home, "remote:disconnect"));
            WaitFor(() => !Connected("content-project") && Status() == "Disconnected");
            // With Enabled cleared, reconnect must refuse; the finally sets it back, because the
            // rest of this test and the other tests need the channel.
            Save(RemoteSettings, "Enabled", string.Empty);
            try
            {
                Assert.Contains("alert: Remote is not enabled!", Site.Command(Home, "remote:reconnect"));
                Assert.False(Connected("content-project"));
            }
            finally
            {
                Save(RemoteSettings, "Enabled", "1");
            }

            // The workflow action sends to an existing job, so the job is made first if it is
            // missing.
            Site.Job("Workflow translations");

            // The log length marks where reading starts, so only lines written after the workflow
            // command count.
            var length = Site.Log().Length;
            // Submitting the page through workflow must reopen the channel that the earlier
            // disconnect closed, before the item is pushed.
            Site.Command(RemotePage, "item:workflow(command={3BD11ED7-15E8-4E35-BAC7-4AD1A506019F})");
            try
            {
                WaitFor(() => Site.Log().Substring(length).Contains("itemPath=\"/sitecore/content/Home/Remote-Page\" pushed"));
                Assert.True(Connected("content-project"));
                Assert.Equal("Connected", Status());
            }
            finally
            {
                // The page goes back to its earlier workflow state and its queue rows are dropped,
                // so the submit can run again.
                Save(RemotePage, "__Workflow state", "{3486365F-00C9-4527-9E54-4F66FFA52A20}");
                Site.Sql("DELETE FROM TranslationQueue WHERE ItemId IN " + RemoteItems);
            }
        }

        [Fact]
        public void GetHtmlUploadsThePageOfTheQueuedItemOrItsContextItemAndGetResourceTheBytes()
        {
            // The queued item's own path comes back as publicUrl, while the body is the rendered
            // Remote-Page with its Title field.
            var html = Upload(Send("getHtml", Queue("{381A48A0-D976-490E-B39B-0402C1A4874E}")));
            Assert.Equal("/Home/Remote-Data", (string)html["publicUrl"]);
            Assert.Contains("<title>Remote-Page</title>", (string)html["body"]);
            Assert.Contains("<div class=\"field\" title=\"Title\">Remote page</div>", (string)html["body"]);
            // The second queued item's body is also the rendered Remote-Page.
            Assert.Contains("<title>Remote-Page</title>", (string)Upload(Send("getHtml", Queue("{C2A95C89-6A5A-46E5-9E3D-F6D5D594FEDD}")))["body"]);
            Site.Sql("DELETE FROM TranslationQueue WHERE ItemId IN " + RemoteItems);

            // getResource takes a site-relative URL; the connector fetches it and uploads the
            // bytes under the returned rid.
            var rid = Send("getResource", "/?sc_itemid=" + Home + "&sc_lang=en");
            // The upload list for the rid must show an HTML content type before the bytes are read
            // from uploads/{rid}.
            WaitFor(() => Uploads(rid).Contains("\"contentType\":\"text/html"));
            Assert.Contains("<title>Home</title>", Site.Get(Site.Cloud + "/operator/uploads/" + rid, null));
        }

        [Theory]
        [InlineData("getHtml", "no-such-file.xml", "Cannot find matched entry by fileUri: no-such-file.xml")]
        [InlineData("getResource", "http://localhost:1/a.png", "Resource is not located on the configured server: http://localhost:1/a.png")]
        [InlineData("getResource", "/?sc_itemid={00000000-0000-0000-0000-000000000001}", "(404) Not Found")]
        public void FailuresAreAnsweredAsErrors(string command, string uri, string message)
        {
            // Each failure is uploaded as an answer with state "error", the requested uri echoed
            // back and the reason in messages: an unknown file uri, a resource on another host, or
            // a missing item that the site answers with 404.
            var error = Upload(Send(command, uri));
            Assert.Equal("error", (string)error["state"]);
            Assert.Equal(uri, (string)error["uri"]);
            Assert.Contains(message, (string)error["messages"][0]);
        }

        [Fact]
        public void RemoteCommandsShowOnlyForItemsOfAProfile()
        {
            // Fetches an item's Content Editor page as the admin user.
            Func<string, string> page = id => Site.Get("/sitecore/shell/Applications/Content Editor.aspx?id=" + Uri.EscapeDataString(id) + "&la=en");
            Assert.Contains("data-command=\"remote:reconnect\"", page(Home));
            Assert.Contains("data-command=\"lanvodex:send\"", page("{16C1BAFC-0879-49BA-9E65-95DDC62AB312}"));
            // The second item gets the send command but no command whose name starts with remote:.
            Assert.DoesNotContain("data-command=\"remote:", page("{16C1BAFC-0879-49BA-9E65-95DDC62AB312}"));
        }

        [Fact]
        public void ServerDisconnectAndAuthenticationErrorCloseForGoodAndReconnectOpensAgain()
        {
            // Each pair holds a command the cloud sends and the reason text the site must log when
            // it closes the channel for it.
            foreach (var pair in new[] { new[] { "disconnect", "Server-enforced disconnect." }, new[] { "authenticationError", "Authentication Error." } })
            {
                var length = Site.Log().Length;
                Send(pair[0], "-");
                // Both the dropped connection and the reason logged after the mark are required,
                // so a line from an earlier pass cannot satisfy the wait.
                WaitFor(() => !Connected("content-project") && Site.Log().Substring(length).Contains("Websocket disconnected: content-project. Reason: " + pair[1]));
                // Reconnect must open the channel again; the next pass needs it too, because Send
                // waits for the connection.
                Assert.Contains("alert: Connected!", Site.Command(Home, "remote:reconnect"));
            }
        }

        [Fact]
        public void ThePageRendersAsTheImpersonatedUserFromMasterWithoutFilteringOnlyWithTheToken()
        {
            // Without the token, the wrong sl_impr value changes nothing: the page renders for the
            // anonymous user with filtering on.
            var page = Site.Get("/?sc_itemid=" + Home + "&sc_lang=en&sl_impr=wrong", null);
            Assert.Contains("<meta name=\"sc_user\" content=\"extranet\\Anonymous\">", page);
            Assert.Contains("<meta name=\"sc_filtering\" content=\"on\">", page);
            // The queue row is added before the impersonated user is set, and the finally removes
            // both.
            var fileUri = Queue(RemotePage);
            Save(RemoteSettings, "Impersonated User", "sitecore\\client");
            try
            {
                // The getHtml render carries the token, so it runs as the configured user, from
                // the master database, with filtering off.
                page = (string)Upload(Send("getHtml", fileUri))["body"];
                Assert.Contains("<meta name=\"sc_user\" content=\"sitecore\\client\">", page);
                Assert.Contains("<meta name=\"sc_database\" content=\"master\">", page);
                Assert.Contains("<meta name=\"sc_filtering\" content=\"off\">", page);
            }
            finally
            {
                Save(RemoteSettings, "Impersonated User", string.Empty);
                Site.Sql("DELETE FROM TranslationQueue WHERE ItemId IN " + RemoteItems);
            }
        }

        [Fact]
        public void ContextUrlKeepsTheReservedParametersAndAddsTheCustomOnes()
        {
            // Loads the site's includes into this process, so the ContentProvider built here reads
            // the same settings.
            Site.Configure();
            var provider = new ContentProvider();
            // Trace: the base URL has a=1 and the custom string tries to set sc_itemid, sc_lang,
            // sc_version and sl_impr; those keep Home, en, 2 and token, while a=1 and b=2 stay and
            // the custom sc_site=shell replaces the website argument.
            var query = HttpUtility.ParseQueryString(provider.BuildContextUrl("http://localhost:5080/?a=1", Home, "en", "2", "website", "token", "sc_itemid=x&sc_lang=fr&sc_version=9&sl_impr=y&b=2&sc_site=shell").Query);
            Assert.Equal(new[] { Home, "en", "2", "token", "1", "2", "shell" }, new[] { "sc_itemid", "sc_lang", "sc_version", "sl_impr", "a", "b", "sc_site" }.Select(n => query[n]));
            // Without custom parameters, sc_site comes from the site argument.
            Assert.Equal("website", HttpUtility.ParseQueryString(provider.BuildContextUrl("http://localhost:5080", Home, "en", "2", "website", "token", null).Query)["sc_site"]);
            // An empty site name leaves sc_site out of the URL.
            Assert.Null(HttpUtility.ParseQueryString(provider.BuildContextUrl("http://localhost:5080", Home, "en", "2", string.Empty, "token", null).Query)["sc_site"]);
        }

        [Fact]
        public void CommandParserDispatchesEachCommandByItsExactNameAndReportsTheRestAsUnknown()
        {
            // Records every handler call, so the test can check what the channel dispatched.
            var handler = new Recorder();
            // Opens a channel of its own for media-project, the project that the Send calls below
            // target.
            var client = new CmsSdkClient(Site.Auth(), "media-project") { ApiGatewayUrl = Site.Cloud };
            client.OpenCommandChannel(handler);
            try
            {
                var html = Send("getHtml", "a.xml", "media-project");
                var resource = Send("getResource", "/b.png", "media-project");
                // "GetHtml" differs only in case and "ping" is no command; both must reach OnError
                // as unknown commands.
                Send("GetHtml", "c.xml", "media-project");
                Send("ping", "d.xml", "media-project");
                // The five non-message calls are connect, getHtml, getResource and the two errors.
                WaitFor(() => handler.Calls.Count(c => !c.StartsWith("message")) == 5);
                Assert.Contains("getHtml a.xml " + html, handler.Calls);
                Assert.Contains("getResource /b.png " + resource, handler.Calls);
                Assert.Equal(2, handler.Calls.Count(c => c == "error Unknown command received."));
                // A server disconnect must end in OnDisconnected with ServerEnforcedDisconnect.
                Send("disconnect", "-", "media-project");
                WaitFor(() => handler.Calls.Contains("disconnected ServerEnforcedDisconnect"));
            }
            finally
            {
                // Closes this client's channel even when an assertion fails.
                client.Disconnect();
            }
        }

        /// <summary>
        /// A project counts as connected when the cloud's connection list holds its id in quotes.
        /// </summary>
        private static bool Connected(string projectId) => Site.Get(Site.Cloud + "/operator/connections", null).Contains("\"" + projectId + "\"");

        /// <summary>
        /// Waits until the project's channel is open, posts the command with the uri escaped, and
        /// returns the rid from the cloud's JSON answer; Upload and Uploads use that rid to find
        /// the connector's reply.
        /// </summary>
        private static string Send(string command, string uri, string projectId = "content-project")
        {
            WaitFor(() => Connected(projectId));
            var answer = Site.Post(Site.Cloud + "/operator/command?projectId=" + projectId + "&cmd=" + command + "&uri=" + Uri.EscapeDataString(uri), new NameValueCollection(), null);
            return (string)JObject.Parse(answer)["rid"];
        }

        /// <summary>
        /// A JSON array of the uploads for the rid; it reads "[]" while there are none.
        /// </summary>
        private static string Uploads(string rid) => Site.Get(Site.Cloud + "/operator/uploads?rid=" + rid, null);

        /// <summary>
        /// Waits for the first upload of the rid and parses its text as JSON, which is the
        /// connector's answer body.
        /// </summary>
        private static JObject Upload(string rid)
        {
            WaitFor(() => Uploads(rid) != "[]");
            return JObject.Parse((string)JArray.Parse(Uploads(rid))[0]["text"]);
        }

        /// <summary>
        /// Posts item:save with a single field to the Content Editor; an empty value clears the
        /// field.
        /// </summary>
        private static void Save(string itemId, string field, string value)
        {
            Site.Post("/sitecore/shell/Applications/Content Editor.aspx?id=" + Uri.EscapeDataString(itemId) + "&la=en", new NameValueCollection { { "__PARAMETERS", "item:save" }, { "field:" + field, value } });
        }

        private static string Queue(string itemId)
        {
            // A fresh random file uri per call, so each lookup matches only the row this call
            // inserts.
            var fileUri = "remote-" + Guid.NewGuid().ToString("N") + ".xml";
            Site.Sql("INSERT INTO TranslationQueue (FileUri, ItemId, SourceLanguage, Status) VALUES ('" + fileUri + "','" + itemId + "','en','New')");
            return fileUri;
        }

        /// <summary>
        /// Reads the word after the header span of the cloud-computing element on Home's editor
        /// page; it is an empty string when nothing matches.
        /// </summary>
        private static string Status() => Regex.Match(Site.Get("/sitecore/shell/Applications/Content Editor.aspx?id=" + Uri.EscapeDataString(Home) + "&la=en"), "cloud-computing[^>]*><span class=\"header\">(\\w+)").Groups[1].Value;

        /// <summary>
        /// Polls for up to 20 seconds and fails the test if the condition never holds.
        /// </summary>
        private static void WaitFor(Func<bool> condition) => Site.Until(condition, seconds: 20);

        private class Recorder : ICommandHandler
        {
            /// <summary>
            /// A concurrent queue, so calls made by the channel can be read by the test while it
            /// polls.
            /// </summary>
            public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

            public void OnConnect() => this.Calls.Enqueue("connect");

            public void OnDisconnected(DisconnectReason reason) => this.Calls.Enqueue("disconnected " + reason);

            public void OnError(Exception exception) => this.Calls.Enqueue("error " + exception.Message);

            /// <summary>
            /// Only the word "message" is recorded, so the test can leave these calls out of its
            /// count.
            /// </summary>
            public void OnMessage(string message) => this.Calls.Enqueue("message");

            /// <summary>
            /// Records cmd, uri and rid, so the test can match each call with the rid that Send
            /// returned.
            /// </summary>
            public void OnGetHtmlCommand(GetHtmlCommand command) => this.Calls.Enqueue(command.cmd + " " + command.uri + " " + command.rid);

            public void OnGetResourceCommand(GetResourceCommand command) => this.Calls.Enqueue(command.cmd + " " + command.uri + " " + command.rid);
        }
    }
}
