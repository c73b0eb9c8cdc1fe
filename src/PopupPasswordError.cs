using TaldaRio;

/// <summary>
/// The error notice shown for a wrong password, opened from its own prefab.
/// </summary>
public class PopupPasswordError : PopupError
{
}
