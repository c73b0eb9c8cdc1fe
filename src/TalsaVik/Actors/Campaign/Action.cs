using TaldaRio.Model.Campaign;

namespace TalsaVik.Actors.Campaign
{
    /// <summary>
    /// An action is an object that, besides an actual action, also contains data referring to the action
    /// (such as additional HTML ActionDecisions and, if need be, command names).
    /// Actions are transient and thus fleeting, since another action will be instantiated after making
    /// a decision in a campaign.
    /// </summary>
    public class Action
    {
        /// <summary>
        /// Action constructor.
        /// </summary>
        /// <param name="psCampaign">Campaign the Action is associated with.</param>
        /// <param name="actionData">ActionData data model corresponding to this action.</param>
        public Action(Campaign psCampaign, ActionData actionData)
        {
            this.Campaign = psCampaign;
            this.Data = actionData;
            // Throws when actionData is null, so every node needs a matching action.
            this.Type = actionData.Type;
        }

        public Campaign Campaign
        {
            get;
            private set;
        }

        public ActionData Data
        {
            get;
            private set;
        }

        public ActionType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Overridden.
        /// Enables a succinct print to output.
        /// </summary>
        /// <returns>A human-readable string of all the data controlled by this class.</returns>
        public override string ToString()
        {
            return string.Format("[Data: {0}, Type: {1}]", Data, Type);
        }
    }
}
