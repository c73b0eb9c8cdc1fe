using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// <para>The animation manager maintains all the animations and animation banks in a game - Each game must implement 
	/// its own version of this, as all games are unique. It will generally take care of creating all the animation banks
	/// of the game at start, and keep a map of the active animations banks and their animations - so they can be used
	/// with an animation player.</para>
	/// 
	/// <para>The Animation Banks can inherits data from different types of sources, some standard banks are given for AssetBundle,
	/// Resource and Game Data -> which will "interpreted" by the bundle into a working state.</para>
	/// 
	/// <para>All banks follow the bundle structure with a root AnimBundle, where all banks also have their own type of AnimBundle asset with
	/// different meta data (for editor purpose) preset.</para>
	/// </summary>
	public class AnimationManager<T> : PersistentSingleton<T, ReuseGameObject>, IAnimationManager where T: AnimationManager<T>
	{
		#region static
		/// <summary>
		/// Frame shared by every instance playing the same clip, and how many instances currently
		/// use it.
		/// </summary>
		public class AnimationFrameCache
		{
			public int Count;
			public int Frame;
		}

		/// <summary>
		/// Non serialized cache of frames for sprite animations
		/// </summary>
		[NonSerialized]
		public static Dictionary<int, AnimationFrameCache> AnimFrameCache = new Dictionary<int, AnimationFrameCache>();
		#endregion // static

		/// <summary>
		/// A list of animation banks this manager holds.
		/// </summary>
		[NonSerialized]
		List<AnimationBank> animBanks = new List<AnimationBank>();

		/// <summary>
		/// A cached map of banks to animation keys
		/// </summary>
		[NonSerialized]
		Dictionary<string, AnimationBank> bankLUT = new Dictionary<string, AnimationBank>();
		
		protected override void OnAwake()
		{
			base.OnAwake();
			InitBanks();
		}

		protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
		{
			base.OnTravelToSceneCompleted(prevScene, newScene);
			// After a scene change all shared frames and use counts are dropped.
			ResetFrameCache();
		}

		/// <summary>
		/// When implementing this manager, use this function to create all banks.
		/// </summary>
		protected virtual void InitBanks()
		{
			// do nothing, must be implemented in subclass
		}

		/// <summary>
		/// Register banks relevant to the current scene / level
		/// </summary>
		/// <param name="banks"></param>
		/// <returns></returns>
		public bool RegisterBanks(List<AnimationBank> banks)
		{
			foreach (var bank in banks)
			{
				// Banks before the failure stay registered; a duplicate bank counts as a failure.
				if (!RegisterBank(bank)) // break at first fail
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Register banks relevant to the current scene / level
		/// </summary>
		/// <param name="bank"></param>
		/// <returns></returns>
		public bool RegisterBank(AnimationBank bank)
		{
			// check we doesn't have the bank
			if (animBanks.AddUnique(bank))
			{
				// register the bank into the animation manager
				bank.Init(this);

				// set as dirty so we get a cache refresh
				UpdateBanks();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Unregister banks
		/// </summary>
		/// <param name="banks"></param>
		/// <returns></returns>
		public bool UnregisterBanks(List<AnimationBank> banks)
		{
			foreach (var bank in banks)
			{
				// Stops at the first bank not registered; the ones before it stay removed.
				if (!UnregisterBank(bank)) // break at first fail
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Unregisters banks resources
		/// </summary>
		/// <param name="bank"></param>
		/// <returns></returns>
		public bool UnregisterBank(AnimationBank bank)
		{
			// check we have animation
			if (animBanks.Remove(bank))
			{
				// unregister the bank from the manager
				bank.Cleanup();
				
				// set as dirty so we get a cache refresh
				UpdateBanks();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Adding a new bank requires to remap the bank keys. So we call this function to update the map in game.
		/// </summary>
		protected virtual void UpdateBanks()
		{
			// cleanup map
			bankLUT.Clear();

			// seed the map animations
			for (int i = 0; i < animBanks.Count; ++i)
			{
				var animBank = animBanks[i];

				// add each key -> highest index gets toppoints
				var animBankKeys = animBank.GetKeys();
				for (int j = 0; j < animBankKeys.Length; ++j)
				{
					if (animBank.HasAnimation(animBankKeys[j]))
					{
						// Banks are walked in registration order, so the bank registered last wins
						// a shared key.
						bankLUT[animBankKeys[j]] = animBank; // always override any registered banks with new key! Giving game the lead!
					}
				}
			}

			// force an asset cleanup after banks has changed!
			Scene.UnloadUnusedAssets();
		}

		/// <summary>
		/// Return a cached frame
		/// </summary>
		/// <param name="clip"></param>
		/// <returns></returns>
		public int GetCachedFrame(tk2dSpriteAnimationClip clip)
		{
			if (clip != null)
			{
				int clipHash = clip.GetHashCode();

				if (!AnimFrameCache.ContainsKey(clipHash))
				{
					// The first instance to ask creates the entry, starting at frame 0.
					AnimFrameCache[clipHash] = new AnimationFrameCache();
				}

				AnimFrameCache[clipHash].Count++; // mark as used

				return AnimFrameCache[clipHash].Frame;
			}

			return 0;
		}

		/// <summary>
		/// Update frame in cache - this function won`t create a new frame entry
		/// </summary>
		/// <param name="clip"></param>
		/// <param name="frame"></param>
		public void UpdateFrameCache(tk2dSpriteAnimationClip clip, int frame)
		{
			if (clip != null)
			{
				int clipHash = clip.GetHashCode();

				// Clips with no entry are ignored, so only clips started through GetCachedFrame
				// are tracked.
				if (AnimFrameCache.ContainsKey(clipHash) && frame != AnimFrameCache[clipHash].Frame)
				{
					AnimFrameCache[clipHash].Frame = frame;
				}
			}
		}

		/// <summary>
		/// Clear a frame cache once
		/// </summary>
		/// <param name="clip"></param>
		public void ClearFrameCache(tk2dSpriteAnimationClip clip)
		{
			if (clip != null)
			{
				int clipHash = clip.GetHashCode();

				if (AnimFrameCache.ContainsKey(clipHash))
				{
					AnimFrameCache[clipHash].Count--;

					// The entry is removed once the last user releases it, so the next Play starts
					// again at frame 0.
					if (AnimFrameCache[clipHash].Count <= 0)
					{
						AnimFrameCache.Remove(clipHash);
					}
				}
			}
		}

		/// <summary>
		/// Clears all cached frames
		/// </summary>
		public void ResetFrameCache()
		{
			AnimFrameCache.Clear();
		}

		/// <summary>
		/// Return a bank based on the key -> if no entry is found return null
		/// </summary>
		/// <param name="animationKey"></param>
		/// <returns></returns>
		public AnimationBank GetBank(string animationKey)
		{
			// A null key throws here.
			animationKey = animationKey.ToLowerInvariant();

			if (bankLUT.ContainsKey(animationKey))
			{
				return bankLUT[animationKey];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Check if animations exist
		/// </summary>
		/// <param name="animationKey"></param>
		/// <returns></returns>
		public bool HasAnimation(string animationKey)
		{
			var bank = GetBank(animationKey);
			return bank != null && bank.HasAnimation(animationKey);
		}

		/// <summary>
		/// Get animation defintion based on a key -> if no animation is found, return null
		/// </summary>
		/// <param name="animationKey">Key for the animations requested</param>
		/// <returns></returns>
		public AnimBundle.AnimationDefinition GetAnimation(string animationKey)
		{
			var bank = GetBank(animationKey);
			if (bank != null)
			{
				return bank.GetAnimation(animationKey);
			}
			else
			{
				// Missing keys are logged and give null rather than throwing.
				PSLog.L(CommonLogCategories.AnimationManager).Invoke(PSLog.Format(":AnimationManager: Failed to load {0}, no AnimationBank registered for it!", animationKey));
				return null;
			}
		}

		/// <summary>
		/// Get animation defintion based on an animation enum -> this enum does not need to be related to game hence the ToString conversion rather than an int enum
		/// </summary>
		/// <param name="animation"></param>
		/// <returns></returns>
		public AnimBundle.AnimationDefinition GetAnimation(Enum animation)
		{
			// Looked up by the enum member's name, so enums from any type work when the name
			// matches a key.
			return GetAnimation(animation.Name());
		}

		/// <summary>
		/// Check if animation enum exist -> <seealso cref="GetAnimation(Enum)"/>
		/// </summary>
		/// <param name="animation"></param>
		/// <returns></returns>
		public bool HasAnimation(Enum animation)
		{
			return HasAnimation(animation.Name());
		}

	}

}
