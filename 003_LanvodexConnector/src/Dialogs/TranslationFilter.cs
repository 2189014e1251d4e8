/*
 * Collects the items a translation request covers, starting from a root item and optionally
 * widening to all its descendants and to related items of the kind named by translateRelated, then
 * removes duplicates.
 */
using Sitecore.Data.Items;
using System.Collections.Generic;
using System.Linq;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Translation;

namespace Lanvodex.Connector.Dialogs
{
    public class TranslationFilter
    {
        public List<Item> GetItemsToTranslate(Item rootItem, bool translateSubitemsChecked, string translateRelated)
        {
            List<Item> items = new List<Item>();

            items.Add(rootItem);

            if (translateSubitemsChecked)
            {
                // The root is added to the descendant list too, so its related items are collected
                // as well; the resulting second copy of the root is removed at the end.
                var descendants = rootItem.Axes.GetDescendants().ToList();
                descendants.Add(rootItem);

                foreach (var descendant in descendants)
                {
                    items.Add(descendant);

                    // A null option or the None constant means related items are skipped.
                    if ((translateRelated != ModuleConstants.RelatedItems.None) && (translateRelated != null))
                    {
                        foreach (Item relatedItem in descendant.GetRelatedItems(translateRelated))
                        {
                            items.Add(relatedItem);
                        }
                    }
                }
            }
            else if ((translateRelated != ModuleConstants.RelatedItems.None) && (translateRelated != null))
            {
                foreach (Item relatedItem in rootItem.GetRelatedItems(translateRelated))
                {
                    items.Add(relatedItem);
                }
            }

            // ItemComparer decides which items count as duplicates; Distinct keeps first
            // occurrences, so the root item stays first.
            return items.Distinct(new ItemComparer()).ToList();
        }
    }
}
