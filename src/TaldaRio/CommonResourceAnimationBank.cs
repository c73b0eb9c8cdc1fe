using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// A AnimationBank that loads anim bundles from a Resource Bundle.
	/// </summary>
	public class CommonResourceAnimationBank : AnimationBankFromResourceBundle<GameResourceAnimationBank, IsCommonBank>
	{
		/// <summary>
		/// Loads from the common resource folder but CreateOrNull builds GameResourceAnimationBank
		/// objects.
		/// </summary>
		public CommonResourceAnimationBank(AnimBundle bundle) : base(bundle)
		{
		}
	}
}
