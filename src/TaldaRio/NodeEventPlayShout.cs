using TaldaRio;

namespace TaldaRio
{
    /// <summary>
    /// Plays a shout key once or in a loop when its node event fires.
    /// </summary>
    public class NodeEventPlayShout : NodeEvent
    {
        /// <summary>
        /// The name of the Shouter Game Event.
        /// </summary>
        public ShouterKey Shout;

        /// <summary>
        /// True if the Shouter Game Event should be called in a loop.
        /// </summary>
        public bool Loop;

        public NodeEventPlayShout() { }

        protected override void ExecuteEvent()
        {
            if (Loop)
            {
                GameClient.Instance.Shouter.ShoutLoop(Shout.Key);
            }
            else
            {
                // Plays once. Loop being false means the shout stops by itself.
                GameClient.Instance.Shouter.Shout(Shout.Key, null, -1f, false);
            }
        }
    }
}
