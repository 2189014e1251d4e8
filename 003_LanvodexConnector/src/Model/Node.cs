namespace Lanvodex.Connector.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// Node to display in tree
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public Node()
        {
            this.children = new List<Node>();
        }
        public string value { get; set; }
        public string label { get; set; }
        public List<Node> children { get; set; }
    }
}
