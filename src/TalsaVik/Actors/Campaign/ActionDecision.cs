using System.Collections.Generic;
using System.Text;
using TaldaRio;
using TaldaRio.Model.Campaign;

namespace TalsaVik.Actors.Campaign
{
    /// <summary>
    /// Instantiated for every ActionDecision level.
    /// </summary>
    public class ActionDecision
    {
        /// <summary>
        /// Id comes from the tree node, not from the action.
        /// </summary>
        public int Id;
        public Campaign Campaign;
        public int IdCampaign;
        /// <summary>
        /// The Action associated with this ActionDecision level.
        /// </summary>
        public Action Action;
        /// <summary>
        /// The ActionDecision associated with this ActionDecision level.
        /// </summary>
        public ActionDecisionData DecisionData;
        public string Url;

        /// <summary>
        /// The decisions associated with the action in this ActionDecision level.
        /// </summary>
        public Dictionary<ActionDecisionType, ActionDecision> DecisionsToMake;
        public Dictionary<int, ActionDecision> NextDecisions;

        /// <summary>
        /// ActionDecision constructor.
        /// </summary>
        /// <param name="psCampaign">Campaign the ActionDecision is associated with.</param>
        /// <param name="actionData">ActionData associated with the action of this level.</param>
        /// <param name="actionDecisionData">ActionDecision associated with the action of this level.</param>
        public ActionDecision(Campaign psCampaign, ActionData actionData, ActionDecisionData actionDecisionData)
        {
            Id = actionDecisionData.Id;
            this.Campaign = psCampaign;
            IdCampaign = this.Campaign.Id;
            this.Action = new Action(this.Campaign, actionData);
            this.DecisionData = actionDecisionData;
            // Reads DecisionData before the null check below, so a null node throws here.
            Url = !string.IsNullOrEmpty(DecisionData.Url)
                ? CampaignApiRequests.GetHtmlActionUrl(DecisionData.Url, psCampaign.KnockData.ClientData)
                : null;
            DecisionsToMake = new Dictionary<ActionDecisionType, ActionDecision>();

            if (this.DecisionData != null)
            {
                foreach (var actionDecisionPair in this.DecisionData.ActionDecisions)
                {
                    // Each child is resolved by its action id, building the whole subtree at
                    // construction time.
                    DecisionsToMake[actionDecisionPair.Key] = new ActionDecision(this.Campaign,
                        this.Campaign.Data.GetActionDataById(actionDecisionPair.Value.IdAction), actionDecisionPair.Value);
                }
            }
        }

        public ActionType Type {
            get { return this.Action.Type; }
        }

        /// <summary>
        /// Overridden.
        /// Enables a succinct print to output.
        /// </summary>
        /// <returns>A human-readable string of all the data controlled by this class.</returns>
        public override string ToString()
        {
            var decisionsToMakeAsString = new StringBuilder();
            foreach (var decision in DecisionsToMake)
            {
                decisionsToMakeAsString.AppendFormat("[{0}: {1}],", decision.Key, decision.Value);
            }
            return string.Format("[Id: {0}, IdCampaign: {1}, Action: {2}, DecisionData: {3}, Url: {4}, DecisionsToMake: {5}]",
                Id, IdCampaign, Action, DecisionData, Url, decisionsToMakeAsString);
        }

        /// <summary>
        /// Helper method to parse an ActionDecision as a string JSON object.
        /// The format for performing a POST on a decision is: {\"id\": 58, \"url\": \"https://{server_name}/get?id=http://{server_name}/sample1.com\"}.
        /// </summary>
        /// <param name="decision">ActionDecision to parse as a JSON object.</param>
        /// <returns>A string JSON object of the ActionDecision's id and url</returns>
        public static string AsStringJsonObject(ActionDecision decision)
        {
            var decisionAsString = new StringBuilder();
            decisionAsString.Append('{');
            // The url is written without escaping; a null Url leaves an empty string between the
            // quotes.
            decisionAsString.AppendFormat("\"id\": {0}, \"url\": \"{1}\"", decision.Id, decision.Url);
            decisionAsString.Append('}');
            return decisionAsString.ToString();
        }

        /// <summary>
        /// Helper method to parse a list of ActionDecisions as a string JSON array.
        /// The format for performing a POST on a decision is an array of ActionDecision objects: [{\"id\": 58, \"url\": \"https://{server_name}/get?id=http://{server_name}/sample1.com\"}, ...].
        /// </summary>
        /// <param name="decisions">A list of ActionDecisions.</param>
        /// <returns>A string JSON array of ActionDecision objects of each ActionDecision's id and url</returns>
        public static string AsStringJsonArray(List<ActionDecision> decisions)
        {
            var decisionsAsString = new StringBuilder();
            decisionsAsString.Append('[');
            for (int i = 0; i < decisions.Count; i++)
            {
                var actionDecision = decisions[i];
                decisionsAsString.AppendFormat("{0}", AsStringJsonObject(actionDecision));
                // A comma goes between items only; an empty list gives "[]".
                if (i != decisions.Count - 1)
                {
                    decisionsAsString.Append(',');
                }
            }
            decisionsAsString.Append(']');
            return decisionsAsString.ToString();
        }
    }
}
