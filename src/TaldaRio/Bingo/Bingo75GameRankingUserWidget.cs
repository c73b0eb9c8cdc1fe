/*
 * Shows the winners of one ranking position: a multiplier label and an avatar. When several
 * winners share the position, it cycles through their avatars with fades and waits for each avatar
 * to load before going on.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Bingo
{
	internal class Bingo75GameRankingUserWidget: AvatarRemoteSprite
	{
		private tk2dTextMesh labelMultiplier;

		private List<Bingo75Winner> listWinners;

		private tk2dSprite spritePowerUp;

		protected override void OnAwake()
		{
			base.OnAwake();
			labelMultiplier = GetChildLabel("LabelMultiplier");
			listWinners = new List<Bingo75Winner>();
			spritePowerUp = GetChildSprite("SpritePowerUp");
			spritePowerUp.SetActive(false);
		}

		public void UpdateWinners(int multiplier, List<Bingo75Winner> listWinners)
		{
			// A negative multiplier leaves the label empty; the manager passes -1 for the special
			// widget.
			labelMultiplier.text = ((multiplier >= 0) ? ("x" + StringUtils.ToSafeString(multiplier)) : string.Empty);
			if (listWinners == null || listWinners.Count == 0)
			{
				DisableAvatarButton();
				// Clears only if winners were being shown, so repeated empty updates do no work.
				if (this.listWinners.Count > 0)
				{
					this.listWinners.Clear();
					spritePowerUp.SetActive(false);
					Clear(false, false);
				}
			}
			else if (this.listWinners.Count != listWinners.Count)
			{
				// Only a change in the winner count restarts the display; the same count with
				// different users keeps the current cycle.
				this.listWinners = listWinners;
				LoopQueue<Bingo75Winner> loop = LoopQueue<Bingo75Winner>.FromArray(listWinners.ToArray());
				InitAvatar(loop.Next());
				NodeActionBlock blockAction = new NodeActionBlock();
				// With several winners the sequence fades in, fades out, then loads the next
				// avatar while blockAction holds the sequence until the load callback unblocks it,
				// and repeats. A single winner gets one 1s fade-in.
				NodeAction action = ((loop.Count > 1) ? NodeActionSequence.Create(NodeActionFadeIn.Create(1.3f), NodeActionFadeOut.Create(1.3f), NodeActionInvoke.Create(delegate
				{
					blockAction.Block = true;
					InitAvatar(loop.Next(), delegate(bool s)
					{
						blockAction.Unblock();
					});
				}), blockAction).Repeat() : NodeActionFadeIn.Create(1f));
				// Stops the previous cycle so it doesn't keep swapping avatars alongside the new
				// one.
				StopAllActions();
				RunAction(action);
			}
		}

		private void InitAvatar(Bingo75Winner winner, Action<bool> onCompleted = null)
		{
			// The power-up badge is set per winner, so it changes as the cycle moves between
			// winners.
			spritePowerUp.SetActive(!string.IsNullOrEmpty(winner.PowerUpUID));
			if (spritePowerUp.IsActive())
			{
				spritePowerUp.SetSprite("Booster-" + winner.PowerUpUID);
			}
			SetAvatarSprite(winner.IdUser, AvatarType.MediumAvatar, onCompleted);
		}

		private void DisableAvatarButton()
		{
			UpdateButton(-1L);
		}
	}
}
