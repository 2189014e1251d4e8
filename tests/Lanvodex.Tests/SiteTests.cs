/*
 * Integration tests that call pages, handlers and Web API routes of the running site through
 * Site.Get, once with Site.Client and once with null in its place, and check that only the
 * Site.Client call gets profile languages, DataTables JSON or the content tree. The tree test
 * moves one item and moves it back in a finally block, so the tree is the same for later tests.
 * The logger test tags one record with a project, then checks the local log and polls the cloud's
 * operator log.
 */
using System;
using System.IO;
using System.Linq;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Extensions;
using Xunit;

namespace Lanvodex.Tests
{
    public class SiteTests
    {
        private const string Module = "/sitecore modules/Shell/Lanvodex.Connector/";

        [Fact]
        public void TranslationStatusPageListsTheProfileLanguagesForClientUsersOnly()
        {
            var page = Site.Get(Module + "TranslationStatus.aspx", Site.Client);
            Assert.Contains("<option value=\"fr-FR\">", page);
            Assert.Contains("<option value=\"de-DE\">", page);
            // The same page fetched with null must not list the profile locale.
            Assert.DoesNotContain("<option value=\"fr-FR\">", Site.Get(Module + "TranslationStatus.aspx", null));
        }

        [Fact]
        public void ItemsHandlerAnswersDataTablesJsonToClientUsersOnly()
        {
            var json = Site.Get(Module + "Items.ashx?draw=7&start=0&length=10&orderby=1&orderdir=asc", Site.Client);
            Assert.Contains("\"draw\":7", json);
            Assert.Contains("\"data\":[", json);
            // With null the handler answers an empty body, not JSON.
            Assert.Equal(string.Empty, Site.Get(Module + "Items.ashx?draw=7&start=0&length=10", null));
        }

        [Fact]
        public void WebApiReturnsTheSiteTree()
        {
            Assert.DoesNotContain("Home", Site.Get("/api/translation/Items", null));
            const string Layout = "{594C9A63-E56D-4D2F-8830-A4460840E5A0}";
            // The move runs before the request and the move back runs in finally, so the item
            // returns to the fixed parent id even when the request throws.
            Shell.Run(Layout, "item:moveto(target=" + Shell.TestItem + ")");
            string json;
            try
            {
                json = Site.Get("/api/translation/Items", Site.Client);
            }
            finally
            {
                Shell.Run(Layout, "item:moveto(target={9E585AED-D5C2-4481-ACE4-F3F0E317A70F})");
            }

            Assert.Contains("\"label\":\"Home\"", json);
            Assert.Contains("\"value\":\"sitecore/content/Home/About-Launch-Sitecore/Getting-Started\"", json);
            Assert.DoesNotContain("Glossary/Layout", json);
        }

        [Fact]
        public void LoggerWritesLocallyAndSendsRecordsOfAProjectToTheCloud()
        {
            Site.Configure();
            var text = "logger test " + Guid.NewGuid();
            // ProjectId is set only around this one Info call and then reset to null, so no later
            // record on this thread carries the project.
            ThreadContext.ProjectId = "content-project";
            LanvodexLogger.Log.Info(text);
            ThreadContext.ProjectId = null;

            Assert.Contains(Sitecore.Diagnostics.Log.Lines, line => line.Contains(text));
            // The cloud log is polled through Site.Until rather than read once.
            Site.Until(() => Site.Get(Site.Cloud + "/operator/logs", null).Contains(text), text, 5);
        }
    }
}
