/*
 * A scheduled agent that runs the ProcessQueue pipeline with a fresh context. A static busy flag
 * makes an overlapping Run call return at once instead of processing the queue a second time.
 */
using System;
using Lanvodex.Connector.Diagnostics;
using Sitecore.Pipelines;
using Sitecore.Tasks;
using Lanvodex.Connector.Translation.Pipelines.ProcessQueue;

namespace Lanvodex.Connector.Tasks
{
  public class QueueProcessingAgent : BaseAgent
  {
    private const string ProcessQueuePipelineName = "ProcessQueue";

    private static readonly object WriteLock = new object();
    private static bool isBusy;

    public void Run()
    {
      // The flag is checked and set under one lock, so only one caller gets past this block while
      // a run is in progress.
      lock (WriteLock)
      {
        if (isBusy)
        {
          return;
        }

        isBusy = true;
      }

      try
      {
        var context = new ProcessQueueContext();
        CorePipeline.Run(ProcessQueuePipelineName, context);
      }
      catch (Exception ex)
      {
        LanvodexLogger.Log.Error("QueueProcesingAgent failed to run.", ex);
      }
      finally
      {
        // Clearing the flag in finally lets the next Run proceed even after the pipeline throws.
        isBusy = false;
      }
    }
  }
}
