/*
 * Extension methods that collect items related to a Sitecore item. GetRelatedItems chooses between
 * two sources. One reads the data source of each rendering on the item's resolved device,
 * optionally adding those items' children. The other follows the item's outgoing link-database
 * references, leaving out targets under the system, layout and template paths.
 * GetPresentationReferrers returns the items that point at this one from their final layout field.
 */
using System.Collections.Generic;
using System.Linq;
using Sitecore;
using Sitecore.Data.Items;
using Sitecore.Links;
using Sitecore.Layouts;
using Lanvodex.Connector.Translation;
using RenderingReference = Sitecore.Layouts.RenderingReference;

namespace Lanvodex.Connector.Extensions
{
  public static class ItemExtensions
  {
    public static bool HasPresentationDetails(this Item item)
    {
      if (item == null)
      {
        return false;
      }

      if ((item.Fields[FieldIDs.LayoutField] != null) && (!string.IsNullOrEmpty(item.Fields[FieldIDs.LayoutField].Value)))
      {
        return true;
      }

      return false;
    }
    
    public static IEnumerable<Item> GetRelatedItems(this Item item, string mode)
    {
      // Any mode that starts with the data-source constant, including the with-child variant,
      // reads renderings; any other mode uses the link database.
      if (mode.StartsWith(ModuleConstants.RelatedItems.DataSource))
      {
        return GetDataSourceRelatedItems(item, mode);
      }

      return GetLinkDBRelatedItems(item);
    }

    private static List<Item> GetDataSourceRelatedItems(Item item, string mode)
    {
      var relatedItems = new List<Item>();
      var renderings = GetListOfSublayouts(DeviceItem.ResolveDevice(item.Database), item);

      if ((renderings != null) && (renderings.Length > 0))
      {
        // Empty data sources are skipped, and those that do not resolve to an item in the item's
        // own database are dropped.
        relatedItems = GetListOfDataSource(renderings)
          .Where(i => !string.IsNullOrEmpty(i))
          .Select(i => item.Database.GetItem(i))
          .Where(i => i != null).ToList();

        // Direct children of every data-source item are appended after all of the data-source
        // items, so an item can appear twice if it is also a child.
        if (mode == ModuleConstants.RelatedItems.DataSourceWithChild)
        {
          var children = new List<Item>();
          foreach (var i in relatedItems)
          {
            children.AddRange(i.Children.ToList());
          }

          relatedItems.AddRange(children);
        }
      }

      return relatedItems;
    }

    private static RenderingReference[] GetListOfSublayouts(DeviceItem device, Item item)
    {
      RenderingReference[] renderings = null;

      // FinalLayoutField is not supported in Sitecore SDK Version 6.6
      if ((item != null) && (item.Fields[Sitecore.FieldIDs.LayoutField] != null) && (!string.IsNullOrEmpty(item.Fields[Sitecore.FieldIDs.LayoutField].Value)))
      {
        renderings = item.Visualization.GetRenderings(device, false);
      }

      return renderings;
    }

    private static List<string> GetListOfDataSource(RenderingReference[] renderings)
    {
      var dataSourceList = new List<string>();

      foreach (RenderingReference x in renderings)
      {
        dataSourceList.Add(x.Settings.DataSource);
      }

      return dataSourceList;
    }

    private static IEnumerable<Item> GetLinkDBRelatedItems(Item item)
    {
      // ItemComparer compares by ID, so several references to one target item yield a single
      // entry.
      return Globals.LinkDatabase.GetItemReferences(item, false)
        .Select(i => i.GetTargetItem())
        .Where(i => i != null)
        .Where(x =>
          !x.Paths.FullPath.StartsWith("/sitecore/system") && 
          !x.Paths.FullPath.StartsWith("/sitecore/layout") &&
          !x.Paths.FullPath.StartsWith("/sitecore/templates"))
        .Distinct(new ItemComparer());
    }

    public static IEnumerable<Item> GetPresentationReferrers(this Item item)
    {
      // Only links recorded from the final layout field count, and source items that no longer
      // resolve are dropped.
      return Globals.LinkDatabase.GetItemReferrers(item, false)
        .Where(x => x.SourceFieldID == FieldIDs.FinalLayoutField)
        .Select(i => i.GetSourceItem())
        .Where(i => i != null);
    }
  }

  internal sealed class ItemComparer : IEqualityComparer<Item>
  {
    public bool Equals(Item x, Item y)
    {
      return x.ID == y.ID;
    }

    public int GetHashCode(Item obj)
    {
      return obj.ID.GetHashCode();
    }
  }
}
