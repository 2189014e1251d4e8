/*
 * Reads and changes an item's Sitecore workflow. It finds the workflow and current state from the
 * item's workflow fields, picks the first state of a workflow that the item's translation profile
 * lists as a target, and moves an item into a state while running that state's actions.
 * GetItemWorkflow feeds GetWorkflowStateForItem, and a state from GetTargetWorkflowState can be
 * passed to MoveToStateAndExecuteActions.
 */
using System.Linq;
using Sitecore;
using Sitecore.Collections;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.Pipelines;
using Sitecore.SecurityModel;
using Sitecore.Workflows;
using Sitecore.Workflows.Simple;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Translation
{
    public class WorkflowHelper
    {
        /// <summary>
        /// Moves the item to the workflow state and execute actions on the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="workflowState">Moves workflow state.</param>
        public void MoveToStateAndExecuteActions(Item item, WorkflowState workflowState)
        {
            // The EditContext saves the new state when disposed, so the state is stored before any
            // action runs.
            using (new EditContext(item))
            {
                item[Sitecore.FieldIDs.WorkflowState] = workflowState.StateID;
            }
            // Child items of a state item are its actions; with none there is nothing to run. The
            // state item is read in the current language with security checks on.
            var targetState = ItemManager.GetItem(workflowState.StateID, Language.Current, Sitecore.Data.Version.Latest, item.Database, SecurityCheck.Enable);
            if (!targetState.HasChildren)
            {
                return;
            }

            // Pipeline.Start runs the state item's children as processors, with these args.
            var pipelineArgs = new WorkflowPipelineArgs(item, (StringDictionary)null, (object[])null);
            Pipeline.Start(targetState, pipelineArgs);
        }

        public WorkflowState GetWorkflowStateForItem(Item item)
        {
            var workflow = GetItemWorkflow(item);
            if (workflow == null)
            {
                return null;
            }

            // Matches StateID text against the item's stored state; the result is null when the
            // stored ID belongs to no state of the workflow.
            return workflow.GetStates().FirstOrDefault(x => x.StateID == item[FieldIDs.WorkflowState]);
        }

        public IWorkflow GetItemWorkflow(Item item)
        {
            var provider = item.Database.WorkflowProvider;
            if (provider == null)
            {
                return null;
            }

            var workflowId = item[FieldIDs.Workflow];
            if (string.IsNullOrEmpty(workflowId))
            {
                return null;
            }

            return provider.GetWorkflow(workflowId);
        }

        /// <summary>
        /// Returns null when the item has no profile or none of the workflow's states appears in
        /// TargetWorkflowStates. The loop follows the workflow's state order, so if the profile
        /// lists several, the one earliest in the workflow wins, not the one earliest in the
        /// profile.
        /// </summary>
        public WorkflowState GetTargetWorkflowState(Item targetItem, IWorkflow workflow)
        {
            var profileService = new ProfileService();
            var profile = profileService.GetProfile(targetItem);
            if (profile == null)
            {
                return null;
            }

            var workflowStates = workflow.GetStates();
            foreach (var state in workflowStates)
            {
                // ID.ToString gives the braced GUID text that StateID is compared with.
                if (profile.TargetWorkflowStates.FirstOrDefault(x => x.ID.ToString() == state.StateID) != null)
                {
                    return state;
                }
            }

            return null;
        }
    }
}
