/*
 * Loader that shows progress as spawned element widgets. Each marked slot in the player's game
 * gets one element, placed under a virtual parent and moved in from the VirtualPosIni point.
 * InitPowerUp restores existing elements without animation. UpdateProgress adds new ones with
 * animation and refreshes the remaining-events counter, the prize and the progress sound, but only
 * when achieved events exceed the last value seen. An element created once the loader is complete
 * calls OnCompleted when its move ends, which shows the completion animation; a Spine EmitParticle
 * event shows the particles.
 */
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
	internal class Bingo75GamePowerUpLoaderElementsWidget : Bingo75GamePowerUpLoaderWidget
	{
		public GameObject PowerUpLoaderElementWidget;
		public int numElements;

		public bool differentParents = true;

		public GameObject ParticlesAnimation;

		public GameObject LoaderCompletedAnimation;

		private List<Transform> virtualElementParents;
		private List<GameObject> elementWitgets;

		protected tk2dTextMesh labelCounter;
		private Vector2 posIni;
		private tk2dTextMesh labelPrizeValue;
		private tk2dSprite spritePrizeIcon;

		private int previousProgress = 0;

		private ProgressSoundPlayer progressSound;


		protected override void OnAwake()
		{
			base.OnAwake();

			posIni = GetChildGameObject("VirtualPosIni").transform.localPosition;
			labelCounter = GetChildLabel("LabelCounter");

			labelPrizeValue = GetChildLabel("LabelPrizeValue");
			spritePrizeIcon = GetChildSprite("SpritePrizeIcon");

			InitElementParents();
			elementWitgets = new  List<GameObject>();

			progressSound = GetComponent<ProgressSoundPlayer>();
		}

		protected virtual void InitElementParents()
		{
			virtualElementParents =  new List<Transform>();

			for (var i = 0; i < numElements; i++)
			{
				// With differentParents off, the same VirtualElements object is looked up each
				// time, so it is added numElements times. Missing children are skipped, which
				// leaves the list shorter.
				var virtualElementParent = GetChildGameObject("VirtualElement" + (differentParents ? i.ToString() : "s"));
				if (virtualElementParent != null)
					virtualElementParents.Add(virtualElementParent.transform);
			}
		}

		protected override void OnStart()
		{
			base.OnStart();

			if (powerUpAnimation != null)
				powerUpAnimation.Event += OnPowerUpAnimationEvent;
		}

		protected override void InitPowerUp(Bingo75PowerUp powerUpLoader, Bingo75PlayerPowerUpGame playerPowerUpGame)
		{
			base.InitPowerUp(powerUpLoader, playerPowerUpGame);

			UpdateCounter(playerPowerUpGame.AmountOfEventsAchieved);
			AddElements(playerPowerUpGame, false);
            UpdatePrize(playerPowerUpGame);
        }

		private void UpdateCounter(int progress)
		{
			if (labelCounter != null)
			{
				// Clamped at zero, so 5 events with 7 achieved shows 0.
				var remaining = Mathf.Max(0,this.powerUpLoader.AmountOfEvents - progress);
				SetCounter(remaining);
			}
		}

		protected virtual void SetCounter(int remaining)
		{
			labelCounter.text = remaining.ToString();
		}

		protected override void UpdateProgress(Bingo75PowerUp powerUpLoader, Bingo75PlayerPowerUpGame playerPowerUpGame)
		{
			base.UpdateProgress(powerUpLoader, playerPowerUpGame);

			// Skips redrawing when the reported progress did not grow.
			if (previousProgress < playerPowerUpGame.AmountOfEventsAchieved)
			{
				UpdateCounter(playerPowerUpGame.AmountOfEventsAchieved);
				AddElements(playerPowerUpGame, true);
				PlayProgressSound(playerPowerUpGame.AmountOfEventsAchieved);

				previousProgress = playerPowerUpGame.AmountOfEventsAchieved;
				UpdatePrize(playerPowerUpGame);

			}
		}

		private void UpdatePrize(Bingo75PlayerPowerUpGame playerPowerUpGame)
		{
			if (labelPrizeValue != null)
			{
				labelPrizeValue.text = playerPowerUpGame.PrizeCurrencyAmount.ToString();
				spritePrizeIcon.SetSprite(playerPowerUpGame.PrizeCurrencyType == "COINS" ? "iconCoin" : "iconCredits");
			}
		}

		private void AddElements(Bingo75PlayerPowerUpGame playerPowerUpGame, bool anim)
		{
			// Starts at the count already created, so only new marked slots get elements: with 2
			// existing and 4 marked it adds indices 2 and 3. Slots beyond the available parents
			// are ignored.
			for (var i = elementWitgets.Count; i < playerPowerUpGame.SlotNumbersMarked.Count; i++)
			{
				if (i < virtualElementParents.Count)
					AddElement(i, playerPowerUpGame.SlotNumbersMarked[i].Number, anim);
			}
		}

		protected virtual void AddElement(int pos, int slotValue,bool anim)
		{
			var element = InstantiateObject(PowerUpLoaderElementWidget);
			element.transform.parent = virtualElementParents[pos];
			// The destination is the parent's origin. progressCompleted is read here, after
			// base.UpdateProgress has set it, so only elements added on the completing update
			// trigger OnCompleted.
			element.GetComponent<Bingo75GamePowerUpLoaderElementWidget>().InitElement(anim, posIni, Vector2.zero, pos, slotValue,progressCompleted, (res) => OnCompleted());
			elementWitgets.Add(element);
		}

		private void PlayProgressSound(int progress)
		{
			if (progressSound == null)
				return;
			progressSound.SetProgress(progress);
		}

		protected virtual void OnPowerUpAnimationEvent(TrackEntry trackEntry, Spine.Event evt)
		{
			if (evt.Data.Name.EqualsIgnoreCase("EmitParticle") && ParticlesAnimation != null)
				ParticlesAnimation.SetActive(true);
		}

		protected virtual void OnCompleted()
		{
			if(LoaderCompletedAnimation != null)
				LoaderCompletedAnimation.SetActive(true);
		}
	}
}
