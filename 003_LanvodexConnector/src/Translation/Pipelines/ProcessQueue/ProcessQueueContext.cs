/*
 * Shared argument object for the queue processors: UploadFiles reads the queued items, profile,
 * job uid, job name, authorization flag and target locales, and FilterEmptyItems removes entries
 * from QueuedItems.
 */
using Sitecore.Pipelines;
using System.Collections.Generic;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Pipelines.ProcessQueue
{
  public class ProcessQueueContext : PipelineArgs
  {
    public List<QueuedItem> QueuedItems { get; set; }
    public TranslationProfile Profile { get; set; }
    public string TranslationJobUid { get; set; }
    public bool AuthorizeJob { get; set; }
    public IEnumerable<string> TargetLocales { get; set; }
    public string JobName { get; set; }
  }
}
