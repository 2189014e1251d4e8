/*
 * Turns queued items into translation requests, either merging items that share a file URI and
 * media flag or wrapping one item alone; each request lists its source items as submissions.
 */
namespace Lanvodex.Connector.Extensions
{
  using System.Collections.Generic;
  using System.Linq;
  using Model;

  public static class QueuedItemExtensions
  {
    public static List<TranslationRequest> AsTranslationRequests(this IEnumerable<QueuedItem> items)
    {
      var translations = new List<TranslationRequest>();
      if (!items.Any())
      {
        return translations;
      }

      // Items with equal FileUri and MediaContent form one request. Source database, language,
      // path and item ID come from the group's first item, so differing values in later items of
      // that group are dropped.
      foreach (var group in items.GroupBy(x => new { x.FileUri, x.MediaContent }))
      {
        translations.Add(new TranslationRequest
        {
          FileUri = group.Key.FileUri,
          MediaContent = group.Key.MediaContent,
          Submissions = group.ToList(),
          SourceDatabase = group.First().SourceDatabase,
          SourceLanguage = group.First().SourceLanguage,
          Path = group.First().Path,
          ItemId = group.First().ItemId
        });
      }

      return translations;
    }

    public static TranslationRequest AsTranslationRequest(this QueuedItem item)
    {
      return new TranslationRequest
      {
        FileUri = item.FileUri,
        MediaContent = item.MediaContent,
        SourceLanguage = item.SourceLanguage,
        SourceDatabase = item.SourceDatabase,
        Path = item.Path,
        ItemId = item.ItemId,
        Submissions = new List<QueuedItem>
        {
          item
        }
      };
    }
  }
}
