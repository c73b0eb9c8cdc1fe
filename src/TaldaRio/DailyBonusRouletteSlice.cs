/*
 * Shows one roulette prize as an icon and an amount. SetPrize stores a BenefitWrapper and calls
 * UpdateSlice. GetLabelText formats the amount, and UpdateSlice chooses the icon sprite from the
 * benefit type and, for items, from the first equipment type. SetBestSlice restyles a slice as a
 * top prize. ResetSlice runs Init again with the slice's roulette and id.
 */
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.REST;
using TaldaRio.REST.Minigames;
using System;

namespace TaldaRio
{
	/// <summary>
	/// Widget that displays an image and text of the prize corresponding to a DailyBonusRoulette slice
	/// </summary>
	public class DailyBonusRouletteSlice : RouletteSlice
	{
		public GameObject HiglightedSticks = null;
		public tk2dTextMesh PrizeLabel;

		public ShaderPreset VipPreset;
		public ShaderPreset VipHighlightedPreset;

        public BenefitWrapper Prize { get; private set; }
        
        protected override void OnAwake()
		{
			base.OnAwake();
			// The sticks stay hidden until SetBestSlice turns them on.
			this.HiglightedSticks.SetActive(false);
		}

		/// <summary>
		/// Sets a prize from server config for the slice
		/// </summary>
		/// <param name="prize">Prize to display on the widget</param>
		public void SetPrize(BenefitWrapper prize)
		{
			this.Prize = prize;
			this.UpdateSlice();
		}

		/// <summary>
		/// Updates current slice label with the prize value
		/// </summary>
		protected override string GetLabelText()
		{
            if (!Application.isPlaying)
            {
                // Outside play mode a fixed placeholder is returned, so no prize data is needed.
                return "99999";
            }

            if (Prize != null)
            {
                // Items show their use count with an x, so MaxUses 3 gives "x3"; other benefits
                // show Value in locale format.
                if (Prize.BenefitType == BenefitWrapper.BenefitTypes.ITEM)
                    return String.Format("x{0}", this.Prize.Item.MaxUses.ToStringLocale());
                else
                    return this.Prize.Value.ToStringLocale();
            }
            else
            {
                // A slice with no prize shows "0".
                return "0";
            }
        }

		/// <summary>
		/// Updates current slice with the prize corresponding icon 
		/// </summary>
		protected override void UpdateSlice()
		{
			base.UpdateSlice();
            if (Prize != null)
            {
                GetChildSprite("SpritePrizeIcon").Map(
                    s =>
                    {
                        switch (this.Prize.BenefitType)
                        {
                            case BenefitWrapper.BenefitTypes.COINS:
                                s.SetSprite("Benefit_coin");
                                break;

                            case BenefitWrapper.BenefitTypes.CREDITS:
                                s.SetSprite("Benefit_credit");
                                break;

                            case BenefitWrapper.BenefitTypes.ITEM:
                                // Only the first equipment type picks the icon, so that list must
                                // have an entry at index 0.
                                switch (this.Prize.Item.EquipmentTypesApiRest[0].Type)
                                {
                                    case EquipmentTypeApiRest.TypeEnum.GiftCard:
                                        s.SetSprite("Benefit_item_card");
                                        break;

                                    case EquipmentTypeApiRest.TypeEnum.Pairs:
                                        s.SetSprite("Benefit_item_pairs");
                                        break;

                                    case EquipmentTypeApiRest.TypeEnum.Turbo:
                                        s.SetSprite("Benefit_item_turbo");
                                        break;

                                    // Type values with no case here, like benefit types with none
                                    // above, leave the sprite as it was.
                                    case EquipmentTypeApiRest.TypeEnum.Unsupported:
                                        s.SetSprite("Benefit_item_generic");
                                        break;
                                }
                                break;

                            case BenefitWrapper.BenefitTypes.POINTS:
                                s.SetSprite("Benefit_points");
                                break;
                        }
                    });
            }
		}

		public void SetVipTextPreset(bool isHighlighted)
		{
			PrizeLabel.GetComponent<CustomShader>().SetPreset((isHighlighted) ? VipHighlightedPreset : VipPreset);
		}

		public void SetBestSlice(int pos)
		{
			// Position 1 gets panel-special1; any other value gets panel-special2.
			spriteSlice.SetSprite((pos==1) ? "panel-special1": "panel-special2");
			// The loop runs to NormalColor.Count, so SelectedColor and CurrentColor must be at
			// least as long.
			for (int i = 0; i < NormalColor.Count; i++)
			{
				NormalColor[i] = Color.white;
				SelectedColor[i] = Color.white;
				CurrentColor[i] = Color.white;
			}
			SetVipTextPreset(true);
			HiglightedSticks.SetActive(true);
		}

        public override void ResetSlice()
        {
            base.ResetSlice();

            // After the base reset, runs Init again with this slice's own roulette and SliceId.
            this.Init(roulette, SliceId);
        }
    }

}
