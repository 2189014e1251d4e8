/*
 * Contract for a step of the dialog options pipeline, which acts on shared pipeline arguments.
 */
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Pipelines.GetDialogOptions
{
    public interface IGetDialogOptionsProcessor
    {
        void Process(DialogOptionsPipelineArgs args);
    }
}
