/*
 * Builds node actions and recycles them through one queue per concrete type. A build takes a
 * queued instance or creates one by reflection, then calls Init with the given arguments on either
 * path. A release cleans an action up and queues it for the next build of that type. Two
 * ready-made animations, show/hide and blink, are built from other actions.
 */
using System.Collections.Generic;
using System;
using TaldaRio.Extensions;

namespace TaldaRio {
	public static class NodeActionFactory {
		/// <summary>
		/// Keys are runtime types, so a subclass never shares a queue with its base class.
		/// </summary>
		private static readonly Dictionary<Type, Queue<INodeAction>> nodePool = new Dictionary<Type, Queue<INodeAction>>();

		/// <summary>
		/// Creates an empty queue the first time a type is seen.
		/// </summary>
		static Queue<INodeAction> InitPool(Type type) {
			if(!nodePool.ContainsKey(type)) {
				nodePool[type] = new Queue<INodeAction>();
			}

			return nodePool[type];
		}

		/// <summary>
		/// Calls Cleanup on each queued action before emptying the queue. A type with no queue is
		/// left alone.
		/// </summary>
		public static void ClearPool(Type type) {
			if(nodePool.ContainsKey(type)) {
				foreach(var node in nodePool[type]) {
					node.Cleanup();
				}
				nodePool[type].Clear();
			}
		}

		public static void ClearPool<T>() where T : INodeAction {
			ClearPool(typeof(T));
		}

		public static INodeAction BuildNodeAction(Type type, params object[] args) {
			var pool = InitPool(type);
			INodeAction action;
			// Init runs for both reused and new instances, so a reused one gets the new arguments.
			if(pool.Count > 0) {
				action = pool.Dequeue();
			} else {
				// Activator needs a public parameterless constructor. A type that is not an
				// INodeAction gives null here.
				action = Activator.CreateInstance(type) as INodeAction;
			}

			action.Init(args);
			return action;
		}

		public static T BuildNodeAction<T>(params object[] args) where T : INodeAction {
			return (T)BuildNodeAction(typeof(T), args);
		}

		public static void ReleaseNodeAction(INodeAction node) {
			// An action already flagged as pooled is not queued a second time, so two builds
			// cannot get the same instance from one release.
			if(node.IsInPool) {
				return;
			}

			var pool = InitPool(node.GetType());
			node.Cleanup();
			pool.Enqueue(node);
		}

		/// <summary>
		/// Showing scales to 1. Hiding scales to 0 and then deactivates the node, chained in a
		/// sequence. The interpolator defaults to Elastic2OutInst.
		/// </summary>
		public static NodeAction CreateShowHideNodeAnim(Node node, bool show, float duration = 0.4f, Interpolator interpolator = null) {
			if(interpolator == null) {
				interpolator = Interpolator.Elastic2OutInst;
			}

			var anim = NodeActionScaleTo.Create(duration, show ? 1 : 0, false).SetInterpolator(interpolator);

			if(!show) {
				return NodeActionSequence.Create(anim, NodeActionInvoke.Create(() => node.SetActive(false)));
			} else {
				return anim;
			}
		}

		public static NodeAction CreateBlinkAnim(float duration = 0.25f, float maxAlpha = 0.5f) {
			return NodeActionBlink.Create(duration, maxAlpha);
		}
	}
}
