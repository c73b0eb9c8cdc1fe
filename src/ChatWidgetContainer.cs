using TaldaRio;

/// <summary>
/// Input container of the chat while it is unrolled: stacked above the scene and its own level
/// (CONTAINER_ODER_CHAT) so touches reach the chat first.
/// </summary>
public class ChatWidgetContainer : WidgetContainer
{
    public override int GetContainerSortingOrder()
    {
        return CONTAINER_ODER_CHAT;
    }
}
