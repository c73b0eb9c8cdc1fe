using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaldaRio;
using static TaldaRio.CampaignManager;
using TaldaRio.Model.Campaign;
using UnityEngine;

namespace TalsaVik.Actors.Campaign
{
    /// <summary>
    /// Runtime form of a campaign tree; CurrentDecision moves from the root as decisions are made.
    /// </summary>
    public class Campaign
    {
        public CampaignData Data;
        public KnockData KnockData;
        public int Id;
        public ActionDecision RootDecision;
        public ActionDecision CurrentDecision;
        public List<ActionDecision> ActionDecisions;
        public List<ActionDecision> HtmlActionDecisions;

        public bool HasHtmlActionDecisions { get { return this.HtmlActionDecisions != null && this.HtmlActionDecisions.Count > 0; } }

        /// <summary>
        /// Campaign constructor.
        /// </summary>
        /// <param name="campaignData">Model of the campaign and its tree.</param>
        /// <param name="knockData">Passes the response from authenticating a play.</param>
        public Campaign(CampaignData campaignData, KnockData knockData)
        {
            this.Data = campaignData;
            this.KnockData = knockData;
            Id = Data.Tree.IdCampaign;
            // The root is built from the tree's own action data, and each ActionDecision builds
            // its children recursively from the tree.
            RootDecision = new ActionDecision(this, Data.GetTreeActionData(), Data.Tree);
            CurrentDecision = RootDecision;
            // ActionDecisions must exist before HTML decisions are scrapped, because that filter
            // reads them and RootDecision.
            ActionDecisions = ScrapActionDecisions();
            HtmlActionDecisions = ScrapHtmlActionDecisions();
        }

        /// <summary>
        /// Collects a list of ActionDecisions for completing the campaign.
        /// </summary>
        /// <returns>A list of ActionDecisions associated with this campaign.</returns>
        private List<ActionDecision> ScrapActionDecisions()
        {
            // Each action is matched to its node by searching the tree; if no node is found, the
            // ActionDecision constructor gets null.
            return Data.Actions.Select(actionData => new ActionDecision(this, actionData, DelveActionDecisionDataFrom(actionData, Data.Tree))).ToList();
        }

        /// <summary>
        /// Outputs a filtered list of ActionDecisions of the HTML type, since there is only a need to have an HTML Url.
        /// </summary>
        /// <returns>A list of ActionDecisions with an HTML ActionType.</returns>
        private List<ActionDecision> ScrapHtmlActionDecisions()
        {
            // The root decision sorts first and the rest keep their order, since OrderBy is a
            // stable sort.
            return ActionDecisions
                .Where(actionDecision => actionDecision.Action.Type == ActionType.HTML)
                .OrderBy(actionDecision => actionDecision.Id == RootDecision.Id ? 0 : 1)
                .ToList();
        }

        /// <summary>
        /// Parse the tree to find the corresponding ActionDecisionData.
        /// </summary>
        /// <param name="action">Action to retrieve in the action decision tree.</param>
        /// <param name="decision">Decision to search in; starts with the root in the tree.</param>
        /// <returns>The ActionDecisionData that corresponds to the passed action's id.</returns>
        private static ActionDecisionData DelveActionDecisionDataFrom(ActionData action, ActionDecisionData decision)
        {
            // Check if it's the root
            if (decision.IdAction == action.Id)
            {
                return decision;
            }

            // Check if it's a child, grandchild, etc.
            foreach (var actionDecisionPair in decision.ActionDecisions)
            {
                // Check first level of children.
                if (actionDecisionPair.Value.IdAction == action.Id)
                {
                    return actionDecisionPair.Value;
                }

                // Depth-first: the first match in dictionary order wins if an action id appears at
                // more than one node.
                var tmpDecision = DelveActionDecisionDataFrom(action, actionDecisionPair.Value);
                if (tmpDecision != null)
                {
                    return tmpDecision;
                }
            }

            // This logs at every level that finds nothing, not only once at the top of the search.
            Debug.Log(string.Format("No ActionDecisionData for id: {0} found in tree.", action.Id));
            return null;
        }

        /// <summary>
        /// Finds the corresponding ActionDecision with the given action decision type.
        /// </summary>
        /// <param name="decisionType">The ActionDecisionType to use in the check.</param>
        /// <param name="data">The ActionDecision's ActionData to retrieve the corresponding ActionCommand.</param>
        /// <returns>The ActionDecision that maps in the key/value pairs to decisionType parameter.</returns>
        public ActionDecision DecisionWasMade(ActionDecisionType decisionType, Hashtable data)
        {
            // Throws if CurrentDecision is already null, which happens once a branch has no next
            // decision.
            var actionData = CurrentDecision.Action.Data;
            if (decisionType == ActionDecisionType.ACCEPT || decisionType == ActionDecisionType.ALL)
            {
                // The command runs only for POSITIVE or ALL, and before moving on, so it belongs
                // to the decision being left.
                if (actionData.ActionCommand != null)
                {
                    CampaignCommandProcessor.ProcessCommand(actionData.ActionCommand.Name, actionData.Content, data);
                }
            }

            var decisionsToMake = CurrentDecision.DecisionsToMake;
            // Prefers the exact type, then falls back to ALL; with neither the walk ends with
            // null.
            CurrentDecision = decisionsToMake.ContainsKey(decisionType)
                ? decisionsToMake[decisionType]
                : decisionsToMake.ContainsKey(ActionDecisionType.ALL)
                    ? decisionsToMake[ActionDecisionType.ALL]
                    : null;
            return CurrentDecision;
        }

        /// <summary>
        /// Finds an ActionDecision in the Campaign with the given id.
        /// </summary>
        /// <param name="idActionDecision">The idActionDecision to search.</param>
        /// <returns>The action decision mapped to the passed in id or null of the search is not found.</returns>
        public ActionDecision FindActionDecisionById(int idActionDecision)
        {
            // Searches only the flat list built from Data.Actions, not nested children.
            return ActionDecisions.FirstOrDefault(actionDecision => actionDecision.Id == idActionDecision);
        }

        /// <summary>
        /// Overriden.
        /// Enables a succinct print to output.
        /// </summary>
        /// <returns>A human-readable string of all the data controlled by this class.</returns>
        public override string ToString()
        {
            var actionDecisionsAsString = new StringBuilder();
            foreach (var actionDecision in ActionDecisions)
            {
                actionDecisionsAsString.AppendFormat("[{0}],", actionDecision);
            }

            var htmlActionDecisionsAsString = new StringBuilder();
            foreach (var actionDecision in HtmlActionDecisions)
            {
                htmlActionDecisionsAsString.AppendFormat("[{0}],", actionDecision);
            }

            return string.Format("[Data: {0}, Id: {1}, RootDecision: {2}, CurrentDecision: {3}, ActionDecisions: {4}, HtmlActionDecisions: {5}, HasHtmlActionDecisions: {6}]",
                Data,
                Id,
                RootDecision,
                CurrentDecision,
                actionDecisionsAsString,
                htmlActionDecisionsAsString,
                HasHtmlActionDecisions);
        }
    }
}
