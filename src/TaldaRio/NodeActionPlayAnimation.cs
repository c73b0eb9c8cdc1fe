/*
 * Plays a Unity Animation forward or backward. The action ends when the animation stops playing,
 * not when a duration runs out.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio {
	
	//Node action that plays a precomponed Unity animation
	class NodeActionPlayAnimation : NodeAction {
		
		private Animation animation ;

		public override void Init(params object[] args) {
			base.Init(1f);
			animation = args.GetOrDefault<Animation>(0);
		}

		public override void Cleanup() {
			animation = null;
			base.Cleanup();
		}

		protected override bool ActionHasEnded() {
			// Completion depends only on isPlaying.
			return !animation.isPlaying;
		}

		protected override void PerformActionLogic() { }

		public override void Run() {
			base.Run();
			// Reverse starts at normalized time 1 with speed -1, so the clip plays back to its
			// beginning.
			if(Reverse) {
				animation.SetNormalizedTime(1f);
				animation.SetSpeed(-1f);
			} else {
				animation.SetNormalizedTime(0f);
				animation.SetSpeed(1f);
			}

			animation.Play();
		}

		public static NodeActionPlayAnimation Create(Animation animation) {
			return NodeActionFactory.BuildNodeAction<NodeActionPlayAnimation>(animation);
		}
	}
}
