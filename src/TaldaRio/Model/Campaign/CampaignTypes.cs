/*
 * Enumerates campaign action decisions, action kinds and frame message types.
 */
namespace TaldaRio.Model.Campaign
{
    /// <summary>
    /// UNDEFINED is last in each enum, so default(T) gives ACCEPT, NATIVE or DECISION rather than
    /// UNDEFINED.
    /// </summary>
    public enum ActionDecisionType
    {
        ACCEPT,
        REJECT,
        ALL,
        UNDEFINED
    }

    public enum ActionType
    {
        NATIVE,
        HTML,
        COMMAND,
        UNDEFINED
    }

    public enum FrameMessageType
    {
        DECISION,
        PACK_UPDATE_REQUEST,
        SHOW_FRAME,
        LOAD_FRAME,
        PARENT_SIZE,
        KILL,
        UNDEFINED
    }
}
