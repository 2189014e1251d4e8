/*
 * Contract for a processor in the queue-translation pipeline, acting on its shared context.
 */
namespace Lanvodex.Connector.Translation.Pipelines.QueueTranslation
{
    public interface IQueueTranslationProcessor
    {
        void Process(QueueTranslationContext args);        
    }
}
