/*
 * Contract for a processor in the queue-processing pipeline, run with a shared context.
 */
namespace Lanvodex.Connector.Translation.Pipelines.ProcessQueue
{
    public interface IProcessQueueProcessor
    {
        void Process(ProcessQueueContext args);        
    }
}
