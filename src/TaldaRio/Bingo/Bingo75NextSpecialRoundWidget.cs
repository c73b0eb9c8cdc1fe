/*
 * Shows how many matches remain until the next round that is not NORMAL in the room's rate
 * sequence, along with that round's icon. It steps from RateSequenceIndex by
 * RateSequenceIncrementPerMatch and wraps at the end of the sequence.
 */
using TaldaRio;
using UnityEngine;

namespace TaldaRio.Bingo
{
	internal class Bingo75NextSpecialRoundWidget : Node
	{
		private tk2dTextMesh labelTitle;

		private tk2dSprite spriteIcon;

		private int numRounds = 0;

		private string nextSpecial = string.Empty;

		private int lastRateSequenceIndex = -1;

		protected override void OnAwake()
		{
			base.OnAwake();
			labelTitle = GetChildLabel("LabelTitle");
			spriteIcon = GetChildSprite("SpriteIconSpecial");
		}

		public void UpdateRoomStatus(Bingo75RoomStatus roomStatus, bool currentGame)
		{
			// For the current game it steps back one increment, so counting starts from the match
			// being played.
			int rateSequenceIndex = roomStatus.RateSequenceIndex - (currentGame ? roomStatus.RateSequenceIncrementPerMatch : 0);
			// Skips the search when the starting index has not changed since the last call.
			if (rateSequenceIndex == lastRateSequenceIndex)
			{
				return;
			}
			int length = roomStatus.RateSequence.Length;
			int roundsAway = 0;
			int sequenceIndex = rateSequenceIndex;
			// Walks at most one lap. With [NORMAL, NORMAL, X, NORMAL], index 0 and step 1, it
			// visits 1 and then 2, giving 2 rounds and icon X. If every entry is NORMAL, the
			// widget is left unchanged.
			for (int i = 0; i < length; i++)
			{
				roundsAway++;
				sequenceIndex = (sequenceIndex + roomStatus.RateSequenceIncrementPerMatch) % length;
				if (roomStatus.RateSequence[sequenceIndex] != "NORMAL")
				{
					UpdateSpecialRoundWidget(roundsAway, roomStatus.RateSequence[sequenceIndex]);

					break;
				}
			}
		}

		private void UpdateSpecialRoundWidget(int numRounds, string nextSpecial)
		{
			// Each part is rewritten only when its value changes, which avoids redundant locale
			// lookups and sprite swaps.
			if (this.numRounds != numRounds)
			{
				labelTitle.text = Singleton<Locales, SingletonNoFeatures>.Instance.Get("Bingo75GameScene.GameForSpecialRound", numRounds);
				this.numRounds = numRounds;
			}
			if (this.nextSpecial != nextSpecial)
			{
				spriteIcon.SetSprite("Special-" + nextSpecial);
				this.nextSpecial = nextSpecial;
			}
		}
	}
}
