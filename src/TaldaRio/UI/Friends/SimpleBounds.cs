namespace TaldaRio.UI.Friends
{
	/// <summary>
	/// The friends panel's scroll area: ProceduralBounds whose height follows the screen.
	/// </summary>
	public class SimpleBounds : ProceduralBounds
	{
	}
}
