/*
 * Reuses the play-shout fields to stop a looped shout when the node event fires, and does nothing
 * when Loop is false.
 */
namespace TaldaRio
{
    public class NodeEventStopShout : NodeEventPlayShout
    {
        public NodeEventStopShout(): base(){}

        protected override void ExecuteEvent()
        {
            if (Loop)
            {
                GameClient.Instance.Shouter.StopShoutLoop(Shout.Key, true, 0.25f);
            }
        }
    }
}
