using System;
using System.Collections.Generic;
using System.Linq;
using Lanvodex.Connector.Model;
using Xunit;

namespace Lanvodex.Tests
{
    [Collection("queue")]
    public class TranslationQueueTests
    {
        private readonly PetaPoco.Database db;

        public TranslationQueueTests()
        {
            QueueDatabase.Reset();
            this.db = new PetaPoco.Database("SitecoreLocalization");
            this.Add("/sitecore/content/Home/A", "fr-FR", "Pushed", "admin", false);
            this.Add("/sitecore/content/Home/B", "de-DE", "Pulled", "editor", false);
            this.Add("/sitecore/media library/C", "fr-FR", "Pushed", "editor", true);
            this.Add("/sitecore/content/Home/D", "fr-FR", "Deleted", "admin", false);
        }

        private void Add(string path, string language, string status, string submitter, bool media)
        {
            this.db.Insert(new QueuedItem { Path = path, TargetLanguage = language, Status = status, SubmittedBy = submitter, MediaContent = media, FileUri = path + ".xml", Created = DateTime.UtcNow });
        }

        private List<string> Find(DataTableSearch search, string orderBy = null, string orderDir = null, int start = 0, int length = 10)
        {
            var page = new TranslationQueue(this.db).FindItems(new DataTablesPageRequest { Search = search, OrderBy = orderBy, OrderDir = orderDir, DisplayStart = start, DisplayLength = length });
            return page.Items.Select(x => x.Path).ToList();
        }

        [Fact]
        public void FindItemsFiltersByEachListAndThePath()
        {
            Assert.Equal(new[] { "/sitecore/content/Home/A", "/sitecore/media library/C" }, this.Find(new DataTableSearch { Statuses = new List<string> { "Pushed" } }));
            Assert.Equal(new[] { "/sitecore/content/Home/B" }, this.Find(new DataTableSearch { Languages = new List<string> { "de-DE" } }));
            Assert.Equal(new[] { "/sitecore/content/Home/A" }, this.Find(new DataTableSearch { Submitters = new List<string> { "admin" }, Statuses = new List<string> { "Pushed" } }));
            Assert.Equal(new[] { "/sitecore/media library/C" }, this.Find(new DataTableSearch { Content = new List<string> { "Media" } }));
            Assert.Equal(new[] { "/sitecore/content/Home/B" }, this.Find(new DataTableSearch { Path = "Home/B" }));
            Assert.Empty(this.Find(new DataTableSearch { Path = "Home", Content = new List<string> { "Media" } }));
        }

        [Fact]
        public void FindItemsOrdersByAWordColumnOnlyAndPages()
        {
            Assert.Equal(new[] { "/sitecore/media library/C", "/sitecore/content/Home/D" }, this.Find(new DataTableSearch(), "Path", "desc", 0, 2));
            Assert.Equal(new[] { "/sitecore/content/Home/B", "/sitecore/content/Home/A" }, this.Find(new DataTableSearch(), "Path", "desc", 2, 2));
            Assert.Equal("/sitecore/content/Home/A", this.Find(new DataTableSearch(), "Id; DROP TABLE TranslationQueue", "asc").First());
        }

        [Fact]
        public void GetAllItemsLeavesDeletedRowsOut()
        {
            var queue = new TranslationQueue(this.db);
            Assert.Equal(3, queue.GetAllItems().Count());
            queue.Delete(queue.GetAllItems().First().Id);
            Assert.Equal(2, queue.GetAllItems().Count());
            Assert.Equal(new[] { "admin", "editor" }, queue.GetAllSubmitters().OrderBy(x => x));
        }
    }
}
