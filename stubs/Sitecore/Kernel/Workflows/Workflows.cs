// Stand-in for the host CMS's workflows: a workflow is an item whose children are its states.
using System.Linq;
using Sitecore.Collections;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Pipelines;

namespace Sitecore.Workflows
{
    public interface IWorkflowProvider
    {
        IWorkflow GetWorkflow(string workflowId);
    }

    public interface IWorkflow
    {
        WorkflowState[] GetStates();
    }

    public class WorkflowState
    {
        public WorkflowState(string stateId, string displayName)
        {
            this.StateID = stateId;
            this.DisplayName = displayName;
        }

        public string StateID { get; private set; }

        public string DisplayName { get; private set; }
    }
}

namespace Sitecore.Workflows.Simple
{
    public class WorkflowProvider : IWorkflowProvider
    {
        private readonly Database database;

        public WorkflowProvider(Database database)
        {
            this.database = database;
        }

        public IWorkflow GetWorkflow(string workflowId)
        {
            var item = this.database.GetItem(workflowId);
            return item == null ? null : new Workflow(item);
        }
    }

    public class Workflow : IWorkflow
    {
        private readonly Item item;

        public Workflow(Item item)
        {
            this.item = item;
        }

        public WorkflowState[] GetStates()
        {
            return this.item.Children.Select(state => new WorkflowState(state.ID.ToString(), state.Name)).ToArray();
        }
    }

    public class WorkflowPipelineArgs : PipelineArgs
    {
        public WorkflowPipelineArgs(Item dataItem, StringDictionary commentFields, object[] parameters)
        {
            // This stub ignores commentFields and parameters and does not expose them, unlike the
            // real args, which keep both for the workflow actions.
            this.DataItem = dataItem;
        }

        public Item DataItem { get; private set; }

        public ProcessorItem ProcessorItem { get; set; }
    }

    public class ProcessorItem : CustomItemBase
    {
        public ProcessorItem(Item innerItem) : base(innerItem)
        {
        }
    }
}
