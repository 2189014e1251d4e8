/*
 * Contract for writing translated content from a source item into a target item.
 */
using Sitecore.Data.Items;

namespace Lanvodex.Connector.Transfer
{
    public interface ITranslationDataImporter
    {
        void UpdateItem(Item sourceItem, Item targetItem);
    }
}
