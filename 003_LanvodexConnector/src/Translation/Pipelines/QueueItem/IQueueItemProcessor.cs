/*
 * Contract for a processor that handles one queued item through its pipeline context.
 */
namespace Lanvodex.Connector.Translation.Pipelines.QueueItem
{
    public interface IQueueItemProcessor
    {
        void Process(QueueItemContext args);
    }
}
