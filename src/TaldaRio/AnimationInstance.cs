using System;
using System.Linq;
using TaldaRio.Anim;
using TaldaRio.Helpers;
using Spine.Unity;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// A simple animation instance, holds basic info about the animation, plays it, keeps track of frames and position within animation - also receives anim notifies
	/// </summary>
	public class AnimationInstance : AnimationEventManager
	{
		/// <summary>
		/// Different animation types
		/// </summary>
		public enum PlayType { All, SpriteAnimation, UnityAnimation };

		[Header("Animation instance")]
		/// <summary>
		/// Type of animation to play
		/// </summary>
		public PlayType Type;

		/// <summary>
		/// Sprite frame to show when played, negative for none
		/// </summary>
		public int InitialSpriteFrame = -1;

		/// <summary>
		/// This is the animation player connected to this instance
		/// </summary>
		public AnimationPlayer Player { get; private set; }

		/// <summary>
		/// Anim definition defined at initialization, holds general settings for this instace
		/// </summary>
		public AnimBundle.AnimationDefinition AnimDefinition { get; private set; }

		private bool holdsFrameCache;

		/// <summary>
		/// Per-frame updates are needed so that TrackAnimations can keep the shared frame cache
		/// current.
		/// </summary>
		protected override void OnAwake()
		{
			base.OnAwake();
			// turn on updates
			GameController.RegisterUpdateCallback(this, true, false);
		}

		/// <summary>
		/// Initializes this instance, this function "gives" this AnimationInstance a meaning - before this its only a container
		/// </summary>
		/// <param name="player">Owning AnimationPlayer</param>
		/// <param name="definition">The type of animation and settings</param>
		public void Init(AnimationPlayer player, AnimBundle.AnimationDefinition definition)
		{
			Player = player;
			AnimDefinition = definition;

			// set settings
			if (AnimDefinition.UseSpriteAnimation)
			{
				// The collection is loaded by name from asset bundles and may be null, in which
				// case the animator is left unchanged.
				var spriteCollection = PersistentSingleton<AssetBundleManager, ReuseGameObject>.Instance.LoadCollection(definition.CollectionName);
				var spriteAnimator = GetAnimator();

				if (spriteCollection != null && spriteAnimator)
				{
					// set animatior collection
					var spriteRenderer = spriteAnimator.GetComponent<tk2dBaseSprite>();
					spriteRenderer.Collection = spriteCollection;
					spriteAnimator.Library = AnimDefinition.Library;
					// DefaultClip depends on this id, so the frame loop below must run after it.
					spriteAnimator.DefaultClipId = spriteAnimator.Library.GetClipIdByName(definition.ClipName);

					for (int i = 0; i < spriteAnimator.DefaultClip.frames.Length; ++i)
					{
						// Every frame is pointed at the loaded collection so the clip draws from
						// it rather than from the one it was built with.
						spriteAnimator.DefaultClip.frames[i].spriteCollection = spriteCollection;
					}
				}
			}
		}


		public void testTrigger(string eventName, AnimationInstance animInstance)
		{
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			TrackAnimations();
		}

		private void TrackAnimations()
		{
			// running sprite anim -> update cache
			if (AnimDefinition != null && AnimDefinition.SyncFrames)
			{
				var spriteAnimator = GetAnimator();
				if (spriteAnimator != null && spriteAnimator.Playing)
				{
					// Only updates an existing entry; the entry is created by GetCachedFrame when
					// Play starts.
					UpdateFrameCache(spriteAnimator.CurrentClip, spriteAnimator.CurrentFrame);
				}
			}
		}

		/// <summary>
		/// Different ways to start an animation...
		/// </summary>
		public void Play()
		{
			gameObject.SetActive(true);

			GatherNotifies();
			// Delegates are cleared before being added again, so repeated Play calls never attach
			// twice.
			RegisterDelegates();

			// -sprite animation
			if (Type == PlayType.All || Type == PlayType.SpriteAnimation)
			{
				var spriteAnimator = GetAnimator();
				if (spriteAnimator != null && spriteAnimator.DefaultClip != null)
				{
					// start from the cached frame when frames are synced
					var initialSpriteFrame = 0;
					if (AnimDefinition != null && AnimDefinition.SyncFrames)
					{
						// Reading the cached frame also counts one more user for the clip;
						// ResetInstance releases it.
						initialSpriteFrame = GetCachedFrame(spriteAnimator.DefaultClip);
						holdsFrameCache = true;
					}

					spriteAnimator.PlayFromFrame(initialSpriteFrame);
				}
				else
				{
					// log
					Warning($"Can not play SpriteAnimation due to mising tk2dSpriteAnimator or collection!");
				}
			}

			// set the initial sprite frame if one is given
			if (AnimDefinition != null && AnimDefinition.UseSpriteAnimation && InitialSpriteFrame >= 0)
			{
				var spriteAnimator = GetAnimator();
				if (spriteAnimator != null && spriteAnimator.DefaultClip != null)
				{
					// Runs after PlayFromFrame, so a fixed initial frame replaces the synced or
					// zero start frame.
					spriteAnimator.SetFrame(InitialSpriteFrame, false);
				}
			}

			// -Unity animation
			if (Type == PlayType.All || Type == PlayType.UnityAnimation)
			{
				var unityAnimation = GetUnityAnimation();
				if (unityAnimation != null)
				{
					if (AnimDefinition != null && AnimDefinition.UnityClip)
					{
						// The clip is added to the Animation component under its own name so that
						// it can then be played by that name.
						unityAnimation.AddClip(AnimDefinition.UnityClip, AnimDefinition.UnityClip.name);
						unityAnimation.Play(AnimDefinition.UnityClip.name);
					}
					else
					{
						unityAnimation.Play();
						Log("Playing default UnityAnimation");
					}
				}
				else
				{
					// log
					Warning($"Can not play Unity Animation due to mising Animation or clip!");
				}
			}
		}

		public void Stop()
		{
			ResetInstance();
		}

		/// <summary>
		/// Resets the state of underlying animator without destroying this instance
		/// </summary>
		public void ResetInstance()
		{

			// reset notifies
			if (Notifies != null)
			{
				for (int i = Notifies.Count - 1; i >= 0; --i)
				{
					Notifies[i].ResetNotify();
				}
			}

			// -animator
			var spriteAnimator = GetAnimator();
			if (spriteAnimator)
			{
				spriteAnimator.Stop();

				// only clear cached frame if this instance has a real definiation
				if (holdsFrameCache && AnimDefinition != null && AnimDefinition.SyncFrames)
				{
					// Releases the count taken in Play; the entry is removed when no instance uses
					// the clip any more.
					ClearFrameCache(spriteAnimator.DefaultClip);
					holdsFrameCache = false;
				}
			}

			// -unity animation
			var unityAnimation = GetUnityAnimation();
			if (unityAnimation)
			{
				unityAnimation.Stop();
			}
		}

		protected override void OnDie()
		{
			base.OnDie();
			// Stopping on destruction releases this instance's hold on the shared frame cache.
			Stop();
		}
	}
}
