using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// A AnimationBank that loads anim bundles from a Resource Bundle.
	/// </summary>
	public class GameResourceAnimationBank : AnimationBankFromResourceBundle<GameResourceAnimationBank, IsGameBank>
	{
		/// <summary>
		/// Loads resources from the game resource folder.
		/// </summary>
		public GameResourceAnimationBank(AnimBundle bundle) : base(bundle)
		{
		}
	}
}
