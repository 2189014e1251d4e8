// Stand-in for the host CMS's getContentEditorWarnings pipeline arguments: the item and the warnings added for it.
using System.Collections.Generic;
using Sitecore.Data.Items;
using Sitecore.Pipelines;

namespace Sitecore.Pipelines.GetContentEditorWarnings
{
    public class GetContentEditorWarningsArgs : PipelineArgs
    {
        public GetContentEditorWarningsArgs(Item item)
        {
            this.Item = item;
        }

        public Item Item { get; private set; }

        public List<ContentEditorWarning> Warnings { get; } = new List<ContentEditorWarning>();

        public ContentEditorWarning Add()
        {
            var warning = new ContentEditorWarning();
            this.Warnings.Add(warning);
            return warning;
        }

        public class ContentEditorWarning
        {
            public string Title { get; set; }

            public string Text { get; set; }

            public string Icon { get; set; }
        }
    }
}
