/*
 * Unit tests for helpers that need no running site: building and shortening file uris, a queue of
 * fixed size, the comparison-aware Replace extension, and the tree builder that nests item paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Remote.Extensions;
using Xunit;

namespace Lanvodex.Tests
{
    public class RulesTests
    {
        [Fact]
        public void FileUriKeepsShortNamesAndCutsLongOnesTo255FromTheEnd()
        {
            // A short path becomes path_id_language.extension unchanged.
            Assert.Equal("/sitecore/content/Home_1234abcd_en.xml", new FileUri("/sitecore/content/Home", "1234abcd", "en", "xml").ToString());

            // A path of 318 characters makes a uri longer than 255, so it is cut to 255 from the
            // start, with "..." in front and the end kept whole.
            var longPath = "/sitecore/content/" + new string('a', 300);
            var uri = new FileUri(longPath, "1234abcd", "en", "xml").ToString();
            Assert.Equal(255, uri.Length);
            Assert.StartsWith("...", uri);
            Assert.EndsWith("a_1234abcd_en.xml", uri);
        }

        [Fact]
        public void FixedSizeQueueKeepsTheNewestUpToItsSize()
        {
            var queue = new FixedSizeQueue<int>(3);
            for (var i = 1; i <= 5; i++)
            {
                queue.Enqueue(i);
            }

            // Capacity 3 after enqueuing 1 to 5: the two oldest values are gone, and Dequeue
            // returns the rest newest first.
            Assert.Equal(new[] { 5, 4, 3 }, queue.Dequeue());
        }

        [Fact]
        public void ComparisonAwareReplaceReplacesEveryOccurrence()
        {
            // Every "a", in either case, is replaced, not only the first one.
            Assert.Equal("b-b-b", "a-A-a".Replace("a", "b", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void TreeBuilderNestsPathsUnderTheirParents()
        {
            var root = new Node();
            // Paths are relative to the /sitecore root; a node for the shared Home parent is made
            // and gets the full path as its value.
            new TreeBuilder().AddChildNodes(root, "/sitecore", new List<string> { "/content/Home/A", "/content/Home/B", "/media/C" });

            Assert.Equal(new[] { "content", "media" }, root.children.Select(x => x.label));
            var home = root.children[0].children.Single();
            Assert.Equal("/sitecore/content/Home", home.value);
            Assert.Equal(new[] { "/sitecore/content/Home/A", "/sitecore/content/Home/B" }, home.children.Select(x => x.value));
        }
    }
}
