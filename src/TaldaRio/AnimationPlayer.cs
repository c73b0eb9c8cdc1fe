namespace TaldaRio
{
	/// <summary>
	/// Owner of the AnimationInstances it plays (each instance keeps it as its Player).
	/// </summary>
	public class AnimationPlayer : Node
	{
	}
}
