/*
 * SourceItem goes into the pipeline and ContextItem comes out; ContextItem stays null if no
 * processor sets it.
 */
using Sitecore.Data.Items;
using Sitecore.Pipelines;

namespace Lanvodex.Connector.Remote.Pipelines.GetItemForContext
{
	public class GetItemForContextArgs : PipelineArgs
	{
		public Item SourceItem;
		public Item ContextItem;

		public GetItemForContextArgs(Item sourceItem)
		{
			this.SourceItem = sourceItem;
		}
	}
}
