/*
 * Picks an item to render in place of one without layout. It first tries an item that references
 * it in presentation, and otherwise its nearest ancestor with presentation details.
 */
using Sitecore.Data.Items;
using Lanvodex.Connector.Extensions;
using System.Linq;

namespace Lanvodex.Connector.Remote.Pipelines.GetItemForContext
{
    public class GetReferredItem : IGetItemForContextProcessor
    {
        public void Process(GetItemForContextArgs args)
        {
            var presentationItem = args.SourceItem.GetPresentationReferrers().FirstOrDefault();
            if (presentationItem != null)
            {
                args.ContextItem = presentationItem;
                return;
            }

            // GetAncestors lists the root first, so LastOrDefault picks the closest matching
            // ancestor.
            var ancestorItem = args.SourceItem.Axes.GetAncestors().LastOrDefault(x => x.HasPresentationDetails());
            if (ancestorItem != null)
            {
                args.ContextItem = ancestorItem;
            }
        }
    }
}
