using TaldaRio;

/// <summary>
/// An amount shown with its currency icon (the reward for unlocking a room); set up in the prefab.
/// </summary>
public class CurrencyIndicator : Node
{
}
