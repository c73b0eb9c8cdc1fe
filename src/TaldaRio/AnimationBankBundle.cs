/*
 * Wraps an AnimBundle as an AnimationBank: key listing, existence checks and definition lookups
 * all forward to the held Bundle, and CreateOrNull builds a T around a given bundle.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public abstract class AnimationBankBundle<T> : AnimationBank where T: class
	{
		public AnimationBankBundle(AnimBundle bundle)
		{
			// A null bundle leaves Bundle unset; otherwise the virtual SetBundle runs here, so a
			// subclass override executes before the subclass constructor body.
			if (bundle != null)
			{
				SetBundle(bundle);
			}
		}

		/// <summary>
		/// information about the bundle such as spawn method.
		/// </summary>
		public AnimBundle Bundle { get; protected set; }

		protected virtual void SetBundle(AnimBundle bundle)
		{
			Bundle = bundle;
		}

		protected override void CleanupBank()
		{
			// do nothing, implement in subclass
		}

		protected override AnimBundle.AnimationDefinition GetBankAnimation(string animationKey)
		{
			return Bundle.GetAnimationDefinition(animationKey);
		}

		protected override string[] GetBankKeys()
		{
			return Bundle.GetKeys();
		}

		protected override bool HasBankAnimation(string animationKey)
		{
			return Bundle.HasKey(animationKey);
		}

		protected override void InitBank()
		{
			// do nothing, implement in subclass
		}

		public static T CreateOrNull(AnimBundle bundle)
		{
			// Reflection passes the bundle as the sole constructor argument, so T needs a public
			// constructor taking one AnimBundle.
			return System.Activator.CreateInstance(typeof(T), new object[] { bundle }) as T;
		}
	}
}
