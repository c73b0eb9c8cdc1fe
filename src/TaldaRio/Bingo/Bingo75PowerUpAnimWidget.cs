/*
 * Destroys its own GameObject TimeToClose seconds after start, so the animation widget removes
 * itself.
 */
using TaldaRio.Bingo;
using UnityEngine;

namespace TaldaRio.Bingo {
    public class Bingo75PowerUpAnimWidget : Node
    {
		public float TimeToClose = 3f;

        protected override void OnStart() {
			base.OnStart();
			Invoke("DestroyWidget", TimeToClose);
		}

		private void DestroyWidget() {
			Destroy(gameObject);
		}

	}
}
