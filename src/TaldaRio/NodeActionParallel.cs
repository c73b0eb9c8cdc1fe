/*
 * Runs a set of child actions side by side and finishes once none of them is still running, or
 * restarts them all if CheckForRepeat allows. Children have auto-return turned off and are
 * released to the pool only in this action's Cleanup. A child without a GameObject takes the
 * parallel action's GameObject when run.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionParallel : NodeAction {
		private List<NodeAction> runningActions;

		public override void Init(params object[] args) {
			base.Init(0, null);
			runningActions = new List<NodeAction>();
			// args is the params array from Create, cast back into a NodeAction array.
			Add(args as NodeAction[]);
		}

		public override void Cleanup() {
			foreach(var action in runningActions) {
				NodeActionFactory.ReleaseNodeAction(action);
			}

			runningActions.Clear();

			base.Cleanup();
		}

		public NodeActionParallel Add(params NodeAction[] actions) {
			foreach(var action in actions) {
				// Auto-return is turned off for each child; release happens in Cleanup instead.
				runningActions.Add(action.SetAutoReturn(false));
			}

			return this;
		}

		public override void Update(float dt) {
			// Does nothing before Init, or while PauseOnFreeze is set and the camera-freeze mutex
			// is closed.
			if(runningActions == null || (PauseOnFreeze && !SceneMutexes.CameraFreezeMutexStatic.IsOpen)) {
				return;
			}

			var runningActionsExist = false;
			// Every unfinished child is stepped on the same frame. A child that finished earlier
			// is skipped but still checked.
			for(int i = runningActions.Count - 1; i >= 0; i--) {
				var action = runningActions[i];
				
				if(!action.HasFinished) {
					action.Update(dt);
				}

				runningActionsExist |= !action.HasFinished;
			}
			
			if(!runningActionsExist) {
				if(this.CheckForRepeat()) {
					// Run restarts every child, not only the finished ones.
					Run();
				} else {
					End();
				}
			}
		}

		protected override void End() {
			base.End();
		}

		public override void Run() {
			base.Run();
			runningActions.ForEach(action => {
				// A child with no target inherits this action's GameObject.
				if(action.GameObject == null) {
					action.GameObject = GameObject;
				}
				action.Run();
			});
		}

		protected override void PerformActionLogic() { }

		public static NodeActionParallel Create(params NodeAction[] actions) {
			return NodeActionFactory.BuildNodeAction<NodeActionParallel>(actions);
		}
		
	}
}
