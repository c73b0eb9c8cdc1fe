namespace TaldaRio.Anim
{
	/// <summary>
	/// Event names the animation system raises itself.
	/// </summary>
	public static class AnimationConstants
	{
		/// <summary>
		/// Raised when a 2D sprite clip completes (sprite clips have no end event of their own).
		/// </summary>
		public const string MANAGER_NOTIFIES_ANIM_END_2D = "AnimEnd2D";
	}
}
