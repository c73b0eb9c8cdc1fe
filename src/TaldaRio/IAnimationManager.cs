/*
 * Manages animation banks and a per-clip frame cache. Banks are registered or unregistered singly
 * or in lists, each call returning a bool, and a bank is found by a shout string.
 */
namespace TaldaRio {
	public interface IAnimationManager {

		bool RegisterBank(AnimationBank bank);
		bool RegisterBanks(System.Collections.Generic.List<AnimationBank> banks);		
		bool UnregisterBank(AnimationBank bank);
		bool UnregisterBanks(System.Collections.Generic.List<AnimationBank> banks);

		AnimationBank GetBank(string shout);
		/// <summary>
		/// The frame cache stores an int frame per tk2dSpriteAnimationClip, which can be cleared
		/// per clip or reset entirely; animations are found by string key or by Enum.
		/// </summary>
		int GetCachedFrame(tk2dSpriteAnimationClip clip);
        void UpdateFrameCache(tk2dSpriteAnimationClip clip, int frame);
        void ClearFrameCache(tk2dSpriteAnimationClip clip);
        void ResetFrameCache();

        AnimBundle.AnimationDefinition GetAnimation(string animationKey);
        AnimBundle.AnimationDefinition GetAnimation(System.Enum animation);
		bool HasAnimation(string animationKey);
        bool HasAnimation(System.Enum animation);
	}
}
