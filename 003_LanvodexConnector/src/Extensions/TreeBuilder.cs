/*
 * Builds a nested Node tree from flat slash-separated paths: each call groups paths by first
 * segment, adds one child per distinct segment, strips that segment and recurses on the
 * remainders.
 */
namespace Lanvodex.Connector.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using Lanvodex.Connector.Model;

    /// <summary>
    /// Build tree
    /// </summary>
    public class TreeBuilder
    {
        /// <summary>
        /// Add child nodes
        /// </summary>
        /// <param name="root">Root node</param>
        /// <param name="parentPath">Parent path</param>
        /// <param name="paths">All items paths</param>
        public void AddChildNodes(Node root, string parentPath, List<string> paths)
        {
            // Grouping merges shared segments, so "/content/Home" and "/content/Glossary" yield
            // one "content" child.
            var current = paths.GroupBy(x => x.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()).ToList();

            if (!current.Any())
            {
                return;
            }

            foreach (var node in current)
            {
                var child = new Node();
                child.label = node.Key;
                // The value joins the parent path and the segment: parent "sitecore" with key
                // "content" gives "sitecore/content".
                child.value = parentPath + "/" + node.Key;
                root.children.Add(child);

                var subitems = new List<string>();
                foreach (var item in node)
                {
                    var prefix = "/" + node.Key;
                    // Removes the leading "/content" from "/content/Home", leaving "/Home" for the
                    // next level.
                    var path = item.StartsWith(prefix, System.StringComparison.Ordinal) ? item.Substring(prefix.Length) : item.Replace(prefix, string.Empty);

                    // A path equal to the prefix leaves nothing behind, so that node stays a leaf.
                    if (!string.IsNullOrEmpty(path))
                    {
                        subitems.Add(path);
                    }
                }

                if (subitems.Any())
                {
                    this.AddChildNodes(child, child.value, subitems);
                }
            }
        }
    }
}
