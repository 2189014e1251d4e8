/*
 * Runs the ProcessQueue core pipeline once, synchronously, with a newly constructed context, then
 * tells the user it finished; nothing from the pipeline's outcome is inspected.
 */
using Sitecore.Diagnostics;
using Sitecore.Pipelines;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;
using Lanvodex.Connector.Translation.Pipelines.ProcessQueue;

namespace Lanvodex.Connector.Commands
{
    public class RunAgents : Command
    {
        private const string ProcessQueuePipelineName = "ProcessQueue";

        public override void Execute(CommandContext context)
        {
            Assert.ArgumentNotNull(context, "context");

            var args = new ProcessQueueContext();
            
            CorePipeline.Run(ProcessQueuePipelineName, args);

            SheerResponse.Alert(Sitecore.Globalization.Translate.Text("Done."));
        }
    }
}
