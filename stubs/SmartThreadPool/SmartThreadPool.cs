// Stand-in for Amib.Threading's SmartThreadPool (only the members the connector calls).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
    public delegate object WorkItemCallback(object state);

    public interface IWaitableResult
    {
        WaitHandle Completed { get; }
    }

    public class SmartThreadPool
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        private int workers;

        public int MaxThreads { get; set; } = 25;

        public IWaitableResult QueueWorkItem(WorkItemCallback callback, object state)
        {
            var result = new WorkItemResult();
            lock (queue)
            {
                queue.Enqueue(() =>
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception)
                    {
                        // as the real pool, a work item's exception stays with the work item
                    }
                    finally
                    {
                        result.Done.Set();
                    }
                });
                if (workers < Math.Max(1, MaxThreads))
                {
                    workers++;
                    new Thread(Work) { IsBackground = true }.Start();
                }
            }
            return result;
        }

        /// <summary>Drops the work items not started yet; the workers end once the queue is empty.</summary>
        public void Shutdown()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }

        /// <summary>
        /// This stub returns nothing, unlike SmartThreadPool's WaitAll, which returns a bool
        /// telling whether every work item completed.
        /// </summary>
        public static void WaitAll(IWaitableResult[] results)
        {
            foreach (var result in results)
            {
                result.Completed.WaitOne();
            }
        }

        private void Work()
        {
            while (true)
            {
                Action next;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        workers--;
                        return;
                    }
                    next = queue.Dequeue();
                }
                next();
            }
        }

        private class WorkItemResult : IWaitableResult
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            public WaitHandle Completed
            {
                get { return Done; }
            }
        }
    }
}
