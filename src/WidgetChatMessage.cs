using TaldaRio;

/// <summary>
/// One chat message box, cloned from the chat's box template and filled by WidgetChat.
/// </summary>
public class WidgetChatMessage : Node
{
}
