using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace TaldaRio.Anim
{
	/// <summary>
	/// This is the base behaviour all animation behaviours should implement. This behaviour will funnel events generated 
	/// from tk2dSpriteAnimator/UnityAnimation of AnimNotifies attached to same gameobject
	/// </summary>
	public class AnimationEventManager : Node
	{
		#region Enums
		/// <summary>
		/// Different prints to show in log
		/// </summary>
		public enum PrintType { Log, Warning, Error }
		#endregion

		/// <summary>
		/// Animation providers
		/// </summary>
		[Header("Animation providers (if None use own components)")]
		/// <summary>
		/// Sprite animator supplying frame events
		/// </summary>
		public tk2dSpriteAnimator Tk2DAnimator;

		/// <summary>
		/// Unity 3D animator supplying frame events
		/// </summary>
		public Animation UnityAnimation;

		/// <summary>
		/// Spine skeleton animator whose events are forwarded; found on the same object when left
		/// empty.
		/// </summary>
		public SkeletonAnimation SpineAnimation;

		/// <summary>
		/// Registered AnimNotifies
		/// </summary>
		protected List<AnimNotify> _notifies = new List<AnimNotify>();

		/// <summary>
		/// List of event notifies, will connect if not created
		/// </summary>
		public List<AnimNotify> Notifies
		{
			// Outside play mode the cached list is never filled, so a fresh list is built on each
			// call; adding to or removing from it then has no lasting effect.
			get
			{
				// while in editor return a new list -> as it changes during lifetime, otherwise the cached list
				return !Application.isPlaying ? new List<AnimNotify>(GetComponents<AnimNotify>()) : _notifies;
			}
		}

		/// <summary>
		/// Debugging is enabled?
		/// </summary>
		[Header("Debug")]
		public bool EnableDebug;

		/// <summary>
		/// Function type
		/// </summary>
		public delegate void OnTriggerEventDelegate(string eventName, AnimationEventManager eventManager);

		/// <summary>
		/// Null while no GameClient instance exists; every frame-cache call below then does nothing
		/// or returns frame 0.
		/// </summary>
		public IAnimationManager AnimManager
		{
			get
			{
				return GameClient.Instance == null ? null : GameClient.Instance.AnimManager;
			}
		}

		/// <summary>
		/// Delegate on event trigger -> used by AnimationManager internally!
		/// </summary>
		/// <param name="eventName"></param>
		/// <param name="EventManager"></param>
		public event OnTriggerEventDelegate OnTriggerEvent;

		protected override void OnAwake()
		{
			base.OnAwake();
			// Notifies are gathered before delegates are registered so that events raised right
			// away already reach them.
			GatherNotifies();

			// register anim delegate
			RegisterDelegates();
		}

		protected override void OnDie()
		{
			base.OnDie();
			// clear anim delegate
			ClearDelegates();
		}

		/// <summary>
		/// Gathers all notifies manually
		/// </summary>
		public void GatherNotifies()
		{
			// if no notifies collected yet
			if (_notifies.Count == 0)
			{
				// gather
				_notifies = new List<AnimNotify>(GetComponents<AnimNotify>());

				// initialize
				for (int i = 0; i < _notifies.Count; i++)
				{
					// Each notify is bound to this manager here; notifies added later must go
					// through RegisterNotify to be bound.
					_notifies[i].Init(this);
				}
			}
		}

		/// <summary>
		/// Return cached/new animator
		/// </summary>
		/// <returns></returns>
		protected virtual tk2dSpriteAnimator GetAnimator()
		{
			// get animator in cache
			var anim = Tk2DAnimator;

			// not yet declared -> search
			if (anim == null)
			{
				anim = GetComponent<tk2dSpriteAnimator>();

				// The lookup is cached only in play mode, so editor previews never write the found
				// component into the serialized field.
				if (Application.isPlaying)
				{
					Tk2DAnimator = anim;
				}
			}

			return anim;
		}

		/// <summary>
		/// Return cached/new animator
		/// </summary>
		/// <returns></returns>
		protected virtual Animation GetUnityAnimation()
		{
			// get animator in cache
			var anim = UnityAnimation;

			// not yet declared -> search
			if (anim == null)
			{
				anim = GetComponent<Animation>();

				if (Application.isPlaying)
				{
					UnityAnimation = anim;
				}
			}

			return anim;
		}

		protected virtual SkeletonAnimation GetSpineAnimation()
		{
			// get animator in cache
			var anim = SpineAnimation;

			// not yet declared -> search
			if (anim == null)
			{
				anim = GetComponent<SkeletonAnimation>();

				if (Application.isPlaying)
				{
					SpineAnimation = anim;
				}
			}

			return anim;
		}

		/// <summary>
		/// Below are all functions for animator, overriden to create new type of animator
		/// </summary>
		/// 
		protected void RegisterDelegates()
		{
			// clear out all delegates
			ClearDelegates();

			// register events for tk2dSpriteAnimator
			var spriteAnimator = GetAnimator();
			if (spriteAnimator != null)
			{
				spriteAnimator.AnimationEventTriggered += AnimationEventTriggered;
				spriteAnimator.AnimationCompleted += AnimationCompleted;
			}

			var spineAnimator = GetSpineAnimation();
			// Spine components are checked with Unity's bool conversion, which also treats
			// destroyed components as missing.
			if (spineAnimator)
			{
				// AnimationState is read right away, so the Spine component must have built its
				// state by the time this runs.
				spineAnimator.AnimationState.Event += OnSpineAnimationEvent;
			}
		}

		protected void ClearDelegates()
		{
			// clear anim providers
			// 2D
			var spriteAnimator = GetAnimator();
			if (spriteAnimator != null)
			{
				spriteAnimator.AnimationEventTriggered -= AnimationEventTriggered;
				spriteAnimator.AnimationCompleted -= AnimationCompleted;
			}

			var spineAnimator = GetSpineAnimation();
			if (spineAnimator)
			{
				spineAnimator.AnimationState.Event -= OnSpineAnimationEvent;
			}
		}

		/// <summary>
		/// Returns the notifies of type T with given tag
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="notifyTag">Tag of notify to find</param>
		/// <returns>All notifies with given tag - null if notifyTag is empty</returns>
		public List<T> FindNotifies<T>(string notifyTag) where T : AnimNotify
		{
			// Searched from the back, so the results come out in reverse registration order.
			var solarNotifies = Notifies;

			// no tag
			if (string.IsNullOrEmpty(notifyTag) || solarNotifies == null)
			{
				// An empty tag gives null rather than an empty list; callers must check for both.
				return null;
			}

			List<T> findings = new List<T>();

			// find the ones with tag
			for (int i = solarNotifies.Count - 1; i >= 0; --i)
			{
				var solarNotify = (solarNotifies[i] as T);
				// Tags are matched without regard to case.
				if (solarNotify != null && notifyTag.EqualsIgnoreCase(solarNotify.Tag))
				{
					findings.Add(solarNotify);
				}
			}

			return findings;
		}

		/// <summary>
		/// Registers an AnimNotify
		/// </summary>
		/// <param name="notify"></param>
		/// <returns></returns>
		public bool RegisterNotify(AnimNotify notify)
		{
			// add
			if (Notifies.AddUnique(notify))
			{
				// set the manager
				notify.Init(this);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Unregister an AnimNotify
		/// </summary>
		/// <param name="notify"></param>
		/// <returns></returns>
		public bool UnregisterNotify(AnimNotify notify)
		{
			// Only removes the notify from the list; it keeps its reference to this manager.
			return Notifies.Remove(notify);
		}

		/// <summary>
		/// Internal: Called when an animation event has happened
		/// </summary>
		/// <param name="animator"></param>
		private void AnimationEventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frameId)
		{
			// frameId is used as a direct index into the clip's frames and must lie inside the
			// frame array.
			tk2dSpriteAnimationFrame animationFrame = clip.frames[frameId];

			TiggerAnimNotify(animationFrame.eventInfo);
		}

		/// <summary>
		/// Internal: called when an animation (clip) completes
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="clip"></param>
		private void AnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
		{
			// Sprite clips have no end event of their own, so a fixed end name is raised when a
			// clip completes.
			TiggerAnimNotify(AnimationConstants.MANAGER_NOTIFIES_ANIM_END_2D);
		}

		/// <summary>
		/// Called by Spine, information is slightly different because events are not enabled on loop clips.
		/// </summary>
		/// <param name="trackEntry"></param>
		/// <param name="evt"></param>
		private void OnSpineAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event evt)
		{
			// Spine events are matched by the name of their event data.
			TiggerAnimNotify(evt.Data.Name);
		}

		/// <summary>
		/// Triggers an anim notify with a custom name
		/// </summary>
		/// <param name="notifyName"></param>
		public void TiggerAnimNotify(string notifyName)
		{
			// get all notifies
			var notifies = Notifies;

			// if we have notifies on object
			if (notifies != null && !string.IsNullOrEmpty(notifyName))
			{
				// go through notifies backwards - so one can remove itself
				for (int i = notifies.Count - 1; i >= 0; --i)
				{
					// Notifies can remove themselves while this loop runs; going backwards keeps
					// the remaining indices valid.
					var notify = notifies[i];

					if (notify.CanTriggerNotify(notifyName))
					{
						notify.TiggerNotify();
					}
				}
			}

			// also tigger to anim manager for auto triggers
			if (OnTriggerEvent != null)
			{
				// Listeners always receive the lower-case name, while notifies above see it as
				// given; a null name throws here.
				OnTriggerEvent(notifyName.ToLowerInvariant(), this);
			}
		}

		/// <summary>
		/// Return a cached frame from a 2D sprite animation clip - interface to manager
		/// </summary>
		/// <param name="clip"></param>
		///  <returns></returns>
		public int GetCachedFrame(tk2dSpriteAnimationClip clip)
		{
			if (AnimManager != null)
			{
				return AnimManager.GetCachedFrame(clip);
			}
			// Without a manager every clip starts from frame 0.
			return 0;
		}

		/// <summary>
		/// Update frame in cache of a 2D sprite animation clip - interface to manager
		/// </summary>
		/// <param name="clip"></param>
		/// <param name="frame"></param>
		public void UpdateFrameCache(tk2dSpriteAnimationClip clip, int frame)
		{
			if (AnimManager != null)
			{
				AnimManager.UpdateFrameCache(clip, frame);
			}
		}

		/// <summary>
		/// Clear a frame cache of a 2D sprite animation clip - interface to manager
		/// </summary>
		/// <param name="clip"></param>
		public void ClearFrameCache(tk2dSpriteAnimationClip clip)
		{
			if (AnimManager != null)
			{
				AnimManager.ClearFrameCache(clip);
			}

		}

		/// <summary>
		/// Reset all frame caches - interface to manager
		/// </summary>
		public void ResetFrameCache()
		{
			if (AnimManager != null)
			{
				AnimManager.ResetFrameCache();
			}
		}

		#region Debug Functions! 
		public void Log(string text)
		{
			DebugPrint(text, PrintType.Log);
		}

		public void Warning(string text)
		{
			DebugPrint(text, PrintType.Warning);
		}

		public void Error(string text)
		{
			DebugPrint(text, PrintType.Error);
		}
		
		/// <summary>
		/// Prints a string to console - Shows line number of caller
		/// </summary>
		/// <param name="text"> Text to print to console</param>
		public void DebugPrint(string text, PrintType type = PrintType.Log)
		{
			// Errors are always printed; logs and warnings only when debugging is enabled.
			if (EnableDebug || type == PrintType.Error)
			{
				switch (type)
				{
					case PrintType.Warning:
						PSLog.W(CommonLogCategories.AnimationManager).Invoke(PSLog.Format(text));
						break;
					case PrintType.Error:
						PSLog.E(CommonLogCategories.AnimationManager).Invoke(PSLog.Format(text));
						break;

					default: // log
						PSLog.D(CommonLogCategories.AnimationManager).Invoke(PSLog.Format(text));
						break;
				}
			}
		}

		#endregion
	}
}
