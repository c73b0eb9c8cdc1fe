using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// A bundle of animation definitions, looked up by key (case-insensitive). The bank made from
	/// the bundle is its Owner and is told when the bundle is destroyed.
	/// </summary>
	public class AnimBundle : MonoBehaviour
	{
		[Serializable]
		public class AnimationDefinition
		{
			public string Key;
			public bool UseSpriteAnimation;
			public string CollectionName;
			public string ClipName;
			public tk2dSpriteAnimation Library;
			public AnimationClip UnityClip;
			[Tooltip("Keep the sprite frame in step with the other instances of the animation")]
			public bool SyncFrames;
		}

		/// <summary>
		/// Descriptor of the asset bundle this came from.
		/// </summary>
		public BundleDescriptor Bundle;

		[NonSerialized]
		public IAnimationBankFromBundle Owner;

		public List<AnimationDefinition> Animations = new List<AnimationDefinition>();

		public AnimationDefinition GetAnimationDefinition(string key)
		{
			return Animations.Find(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));
		}

		public bool HasKey(string key)
		{
			return GetAnimationDefinition(key) != null;
		}

		public string[] GetKeys()
		{
			return Animations.ConvertAll(a => a.Key).ToArray();
		}

		private void OnDestroy()
		{
			if (Owner != null)
				Owner.OnBundleDestroyed();
		}
	}
}
