using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{

	/// <summary>
	/// <para> Animation bank is a part that can hold one or more animations - this is the main part of the animation manager.</para>
	/// 
	/// <para><see cref="AnimationManager">AnimationMangaer</see></para>
	/// 
	/// <para>- A game can hold an essay of AnimationBanks with animations</para>
	/// <para>- Animation Banks are the middle man between the game and the actual animation</para>
	/// <para>- A banks can be what ever the implementaion wants it to be, it can just hold an AnimationBundle (the data) or a .net Dictionary</para>
	/// </summary>
	public abstract class AnimationBank
	{
		/// <summary>
		/// information about the bundle such as spawn method.
		/// </summary>
		private AnimBundle bundle;

		/// <summary>
		/// The last index used in registering animations to animation manager
		/// </summary>
		public int LastIndex { get; private set; }

		/// <summary>
		/// Manager owning this bank
		/// </summary>
		public IAnimationManager Owner { get; private set; }

		/// <summary>
		/// Register banks into manager
		/// </summary>
		/// <param name="owner"></param>
		/// <returns></returns>
		public void Init(IAnimationManager owner)
		{
			// mark owner
			Owner = owner;

			// forward to override
			InitBank();

			// build new keycache
			CleanKeyCache();
		}

		/// <summary>
		/// Clear banks from manager
		/// </summary>
		/// <param name="owner"></param>
		/// <returns></returns>
		public void Cleanup()
		{
			// forward to bank
			CleanupBank();

			// invalidate key cache
			CleanKeyCache();

			// mark owner as null, as we didn't had any owner
			Owner = null;
		}

		/// <summary>
		/// Caches and returns keys
		/// </summary>
		/// <returns></returns>
		public string[] GetKeys()
		{
			// An empty array counts as not built, so a bank with no keys asks for them again on
			// each call.
			if (keyCache == null || keyCache.Length == 0)
			{
				// Keys are stored in lower case, matching the lower-casing of lookups in
				// HasAnimation and GetAnimation.
				keyCache = GetBankKeys().ToLower();
			}
			return keyCache;
		}

		/// <summary>
		/// Invalidates the key cache and will make it rebuild upon next usage
		/// </summary>
		public void CleanKeyCache()
		{
			// The cache is emptied rather than set to null, so GetKeys always has an array to
			// check.
			System.Array.Resize(ref keyCache, 0);
		}

		/// <summary>
		/// Check if animation key exists
		/// </summary>
		/// <param name="animationKey"></param>
		/// <returns></returns>
		public bool HasAnimation(string animationKey)
		{
			// A null key throws here.
			return HasBankAnimation(animationKey.ToLowerInvariant());
		}

		/// <summary>
		/// Get an animation if key exists
		/// </summary>
		/// <param name="animationKey"></param>
		/// <returns></returns>
		public AnimBundle.AnimationDefinition GetAnimation(string animationKey)
		{
			return GetBankAnimation(animationKey.ToLowerInvariant());
		}

		// keycache
		private string[] keyCache = new string[0];

		/// <summary>
		/// Attach a bank into manager - just add all keys to the lookup table
		/// </summary>
		/// <param name="owner"></param>
		/// <returns></returns>
		protected abstract void InitBank();

		/// <summary>
		/// Clear banks from manager
		/// </summary>
		/// <param name="owner"></param>
		/// <returns></returns>
		protected abstract void CleanupBank();

		/// <summary>
		/// Returns the keys of this bank, empty if no animations
		/// </summary>
		/// <returns></returns>
		protected abstract string[] GetBankKeys();

		/// <summary>
		/// Get an animation on this bank - this may not be the entry actually asked for, (asks for game->bank returns common->bank
		/// </summary>
		/// <returns></returns>
		protected abstract bool HasBankAnimation(string animationKey);

		/// <summary>
		/// Get the animation if this bank has it
		/// </summary>
		/// <param name="animationKey"></param>
		/// <returns></returns>
		protected abstract AnimBundle.AnimationDefinition GetBankAnimation(string animationKey);

	}
}
