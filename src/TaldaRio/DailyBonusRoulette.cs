/*
 * Fills a roulette's slices with server prizes, then drives the spin and the final highlight.
 * SetBenefits stores the prize array and calls UpdatePrizes. When the count matches Slices,
 * UpdatePrizes may move the top two values to slots 0 and 6 for payment roulettes, then gives each
 * prize to its slice. HighlightSelectedSlice runs on OnEndedSpinning and darkens the spin button.
 * ResetState later restores the button color saved by that highlight and resets the slices.
 */
using System.Linq;
using TaldaRio.REST;
using TaldaRio.REST.Minigames;
using TaldaRio.Extensions;
using TaldaRio.Model;
using UnityEngine;
using System;

namespace TaldaRio
{
	/// <summary>
	/// Displays and manage a roulette of prizes after playing a MiniGame as a bonus for consecutive visits within a timeout
	/// </summary>
	public class DailyBonusRoulette : Roulette {
        public ExtraBonusMinigame Minigame;
        public Button SpinButton {
            get;
            private set;
        }
		private BenefitWrapper[] prizes = null;

		private Color originalColor;

		protected override void OnAwake()
		{
			base.OnAwake();

			SpinButton = this.GetChildButton("SpinButton");
			
			// Removing before adding keeps the handler from being subscribed twice.
			this.OnEndedSpinning -= HighlightSelectedSlice;
			this.OnEndedSpinning += HighlightSelectedSlice;
		}

		/// <summary>
		/// Updates all prize widgets
		/// </summary>
		public void UpdatePrizes()
		{
			// Check number of prizes
			if (this.prizes.Length == this.Slices)
			{
				// Move the two highest prizes to the first and the seventh slice
				if (Minigame.IsPaymentRoulette)
				{
					this.RelocatePrizes();
				}
				
				// Update all widgets
				for (int i = 0; i < Slices; i++)
				{
					// Slices that are not DailyBonusRouletteSlice are skipped.
					DailyBonusRouletteSlice slice = SliceList[i] as DailyBonusRouletteSlice;
					if (slice != null)
					{
                        slice.SetPrize(this.prizes[i]);
                    }
                }				
			}
			else
			{
				Debug.LogWarning(String.Format("Server gave us a wheel that has not the same number of slices that our Roulett! Server:{0} expected:{1}", prizes.Length, Slices));
			}
		}

		private void RelocatePrizes()
		{
			// Picks the highest Value; for example, values 10, 50, 30 with 50 at index 1 swap it
			// into index 0.
			BenefitWrapper max = this.prizes.OrderByDescending(element => element.Value).Distinct().First();
			int maxIndex = prizes.IndexOf(max);
			if (maxIndex != 0){
				SwapObjects(ref prizes[0], ref prizes[maxIndex]);
			}

			// Takes the second entry of the descending order, which after the first swap is
			// elsewhere, and moves it to index 6. With fewer than two entries, First throws
			// InvalidOperationException.
			BenefitWrapper min = this.prizes.OrderByDescending(element => element.Value).Distinct().Skip(1).First();
			int minIndex = prizes.IndexOf(min);
			if (minIndex != 6){
				SwapObjects(ref prizes[6], ref prizes[minIndex]);
			}
		}

		private void SwapObjects(ref BenefitWrapper a, ref BenefitWrapper b){
			var c = a;
            a = b;
            b = c;
		}

		private void FakeSpin()
		{
			this.SpinRandom(5, 10);
			StopAtRandom();
		}

		private void DoSpin()
        {
            // Spins only once prizes are set and non-empty; the button is disabled for the spin.
            if (this.prizes != null && this.prizes.Length > 0)
            {
                SpinButton.Disable();

                this.SpinRandom(5, 10);

                PlayExtraBonusMinigame(this.StopAtPrize);
            }
		}

        private void PlayExtraBonusMinigame(Action<int> Callback)
        {
        }

        public void StopAtPrize(int prizeIndex)
        {
            // -1 means no specific prize, so the wheel stops at a random slice.
            if (prizeIndex != -1)
            {
                this.StopAt(prizeIndex);
            }
            else
            {
                this.StopAtRandom();
            }
        }

        public BenefitWrapper[] SetBenefits(BenefitWrapper[] benefits)
		{
			prizes = benefits;
			this.UpdatePrizes();

			// Returns the same array the caller passed, which RelocatePrizes may have reordered in
			// place.
			return prizes;
		}

		public void HighlightSelectedSlice()
		{
            for (int i = 0; i < SliceList.Count; i++)
			{
				SliceList[i].HighlightSelectedSlice();
			}

			tk2dSprite btnSprite = SpinButton.GetComponent<tk2dSprite>();
			// The undarkened color is saved here for ResetState, so ResetState should follow a
			// highlight.
			originalColor = btnSprite.color;
			btnSprite.color = btnSprite.color.MakeDarker();
		}

		public void ResetState()
		{
			tk2dSprite btnSprite = SpinButton.GetComponent<tk2dSprite>();
			btnSprite.color = originalColor;

			for (int i = 0; i < SliceList.Count; i++)
			{
				SliceList[i].ResetSlice();
			}
		}
	}
}
