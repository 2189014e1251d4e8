/*
 * Carries the options chosen in a translation dialog through a Sitecore pipeline.
 */
using Sitecore.Pipelines;

namespace Lanvodex.Connector.Model
{
    public class DialogOptionsPipelineArgs : PipelineArgs
    {
        public bool ShowOptions { get; set; }

        public bool TranslateSubitems { get; set; }

        public string RelatedItemsOption { get; set; }
    }
}
