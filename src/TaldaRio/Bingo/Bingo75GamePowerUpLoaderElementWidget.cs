/*
 * Handles one collectible element of a power-up loader. InitElement picks the element's sprite and
 * then either snaps it to its final spot or starts it at a given point and optionally tweens it
 * there. When the tween ends, it stops the animator and may hide the element. If the loader was
 * complete when the element was created, it also fires the completion callback.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
	internal class Bingo75GamePowerUpLoaderElementWidget : Node
	{
		private Animator animator;
		private tk2dSprite spriteElement;
		public bool MoveOnEvent;
		public bool DisableOnFinished;

		public CommonSFXKeys powerUpShouterKey;

		public string prefixAssetName = string.Empty;
		public int numAssets = 1;
		public bool randomAsset = true;

		public float randomRotationMin = -50;
		public float randomRotationMax = 50;

		public float AnimationDuration = 2;
		public bool Bounce = true;

		private Vector2 posFin;

		private bool progressCompleted;
		private System.Action<bool> callbackCompleted;

		protected override void OnAwake()
		{
			base.OnAwake();

			animator = GetComponent<Animator>();
			spriteElement = GetChildSprite("SpriteElement");
		}

		public void InitElement(bool anim, Vector3 posIni, Vector2 posFin, int posElement, int slotValue, bool progressCompleted, System.Action<bool> callbackCompleted)
		{
			// Sprite suffix example: with randomAsset set, slotValue 17 and numAssets 5 give 17 %
			// 5 + 1 = 3; without it, posElement 0 gives 1.
			spriteElement.SetSprite(prefixAssetName + (!randomAsset ? posElement + 1 : slotValue%numAssets + 1));
			// Each later element's sorting order is lowered by its index.
			spriteElement.SortingOrder -= posElement;

			this.posFin = posFin;

			this.progressCompleted = progressCompleted;
			this.callbackCompleted = callbackCompleted;

			if (!anim)
			{
				transform.localPosition = posFin;
				animator.enabled = false;
			}
			else
			{
				// The parent's local position is subtracted so that the start point is expressed
				// relative to the element's parent.
				transform.localPosition = posIni - transform.parent.localPosition;
				// With MoveOnEvent set, the element stays at its start point here.
				if (!MoveOnEvent)
					MoveElementToDestination();
			}

			transform.localScale = new Vector2(Random.Range(1,2) == 1 ? -1 : 1, 1);
			transform.rotation = Quaternion.Euler(1, 1, Random.Range(randomRotationMin, randomRotationMax));

			GameClient.Instance.Shouter.Shout(powerUpShouterKey);
		}

		 private void MoveElementToDestination()
		 {
			 NodeAction move = NodeActionMoveTo.Create(AnimationDuration, posFin, false, null);

			 if(Bounce)
				 move = move.SetInterpolator(Interpolator.BounceOutInst);

			 RunAction(NodeActionSequence.Create(move,
				 NodeActionInvoke.Create(() =>
				 {
					 animator.enabled = false;
					 this.SetActive(!DisableOnFinished);

					 if (progressCompleted)
						 callbackCompleted(this);
				 })));
		 }
	}
}
