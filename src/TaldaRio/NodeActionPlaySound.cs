/*
 * Plays a named sound through the AudioManager instance, from an action with a duration of 0.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	class NodeActionPlaySound : NodeAction {
		private string sound;
		private bool common;

		/// <summary>
		/// Arguments are 0 sound name (empty if absent) and 1 common flag, passed straight to
		/// PlaySound.
		/// </summary>
		public override void Init(params object[] args) {
			base.Init(0);
			sound  = args.GetOrDefault<string>(0, string.Empty);
			common = args.GetOrDefault<bool>(1, false);

		}

		protected override void PerformActionLogic() {
			AudioManager.GetInstance().PlaySound(sound, common);
		}

		public static NodeActionPlaySound Create(string sound, bool common = false) {
			return NodeActionFactory.BuildNodeAction<NodeActionPlaySound>(sound, common);
		}
	}
}
