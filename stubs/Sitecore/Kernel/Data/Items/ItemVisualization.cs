// Stand-in for the host CMS's item presentation: the layout field holds <r><d id="{device}" l="{layout}"><r id="{rendering}" ph="main" ds="..."/></d></r>.
using System.Linq;
using System.Xml;
using Sitecore.Layouts;
using Sitecore.Xml;

namespace Sitecore.Data.Items
{
    public class ItemVisualization
    {
        private readonly Item item;

        internal ItemVisualization(Item item)
        {
            this.item = item;
        }

        public Item Layout
        {
            get
            {
                var device = this.Device(DeviceItem.ResolveDevice(this.item.Database));
                return device == null ? null : this.item.Database.GetItem(XmlUtil.GetAttribute("l", device));
            }
        }

        /// <summary>
        /// The checkLayout argument is ignored in this stub, and the renderings are read from the
        /// chosen device whether or not it names a layout.
        /// </summary>
        public RenderingReference[] GetRenderings(DeviceItem device, bool checkLayout)
        {
            var node = this.Device(device);
            return node == null ? new RenderingReference[0] : node.ChildNodes.OfType<XmlElement>()
                .Select(r => new RenderingReference(r.GetAttribute("ds"))).ToArray();
        }

        private XmlElement Device(DeviceItem device)
        {
            // When the final layout field has a value, it is used whole in place of the shared
            // layout; Sitecore stores final layout as a delta over the shared layout and merges
            // the two.
            var value = this.item[FieldIDs.FinalLayoutField];
            var document = XmlUtil.LoadXml(string.IsNullOrEmpty(value) ? this.item[FieldIDs.LayoutField] : value);
            var devices = document == null ? new XmlElement[0] : document.DocumentElement.ChildNodes.OfType<XmlElement>().ToArray();
            return devices.FirstOrDefault(d => device != null && ID.TryParse(d.GetAttribute("id"), out var id) && id == device.ID) ?? devices.FirstOrDefault();
        }
    }
}
