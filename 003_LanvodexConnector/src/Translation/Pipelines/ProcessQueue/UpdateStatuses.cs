/*
 * Refreshes translation progress for pushed queue entries by passing each group of entries that
 * share a file URI to StatusManager.UpdateStatus on a thread pool. It waits for all groups to
 * finish before returning. The queue property is replaced at the start of every Process call.
 */
using Amib.Threading;
using Sitecore.Configuration;
using System.Collections.Generic;
using System;
using System.Linq;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Status;

namespace Lanvodex.Connector.Translation.Pipelines.ProcessQueue
{
  public class UpdateStatuses : IProcessQueueProcessor
  {
    public TranslationQueue queue { get; set; }

    private const string StatusUpdateDelaySetting = "SitecoreLocalization.StatusUpdateDelay";

    public void Process(ProcessQueueContext args)
    {
      queue = new TranslationQueue();

      // Delay in minutes, 0 by default. With a value of 5, an entry updated at 10:00 UTC is only
      // checked after 10:05 UTC.
      var statusDelay = Settings.GetIntSetting(StatusUpdateDelaySetting, 0);

      var smartThreadPool = new SmartThreadPool();
      smartThreadPool.SetMaxThreads();
      var taskCompleted = new List<IWaitableResult>();
      var statusManager = new StatusManager();

      LanvodexLogger.Log.Info("Start checking translation progress");

      var pushedItems = queue
        .GetPushedItems()
        .Where(x => x.Updated.AddMinutes(statusDelay) < DateTime.UtcNow)
        .ToList();

      LanvodexLogger.Log.Info(string.Format("{0} items in 'Pushed' (In Progress) state will be checked", pushedItems.Count));

      // One work item per file URI, covering every pushed entry with that URI.
      var groupedItems = pushedItems.GroupBy(x => x.FileUri);
      foreach (var items in groupedItems)
      {
        taskCompleted.Add(smartThreadPool.QueueWorkItem(statusManager.UpdateStatus, items));
      }

      SmartThreadPool.WaitAll(taskCompleted.ToArray());
      smartThreadPool.Shutdown();

      LanvodexLogger.Log.Info("Completed checking translation progress");
    }
  }
}
