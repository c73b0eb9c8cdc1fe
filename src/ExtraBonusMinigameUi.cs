/*
 * Drives the bonus roulette screen. It turns the benefit list for the selected bet into wheel
 * slices and answers the spin button by raising the base class action event. Once the server
 * reward arrives through SetReward, it fills the prize panel and stops the wheel on the matching
 * slice. When the roulette reports it has stopped, the reward panel appears, sounds play, and the
 * reward-shown event lets Minigame.OnRewardShown turn notifications back on. A payment variant
 * restyles the slices and shows either a price or a spin label, depending on whether a ticket is
 * held.
 */
using UnityEngine;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Minigames;
using TaldaRio.Extensions;
using TaldaRio.Model.Store;
using TaldaRio.REST.Minigames;

public class ExtraBonusMinigameUi : MinigameUi
{
	public DailyBonusRoulette Roulette;
	public GameObject RewardObject;
	public GameObject SpinButtonParticles;

	public Button ButtonClose;

	public tk2dSprite SpriteBlack;
	public tk2dTextMesh LabelSpin;
	public tk2dTextMesh LabelPrice;

	public List<tk2dSprite> SpriteBounds;
	public List<DailyBonusRouletteSlice> Slices;
	public List<Color> PaymentSliceColors;
	public List<tk2dSprite> SeparationSprites;
	public tk2dSprite FlipperSprite;
	public List<tk2dSprite> KnobShineSprite;

	public Color ColorSeparation;
	public Color ColorShine;

	public tk2dTextMesh LabelVipAmount;
	public TaldaRio.GridLayout VipGroup;

	private BetBenefits benefits;
	private MinigameReward reward;
	private ExtraBonusMinigameSFX sfx;

	public ExtraBonusMinigame Minigame;

	private bool hasTicket = false;
	
	protected override void OnAwake ()
	{
		// The sound helper is built from the shouter of the scene that is current at awake time.
		// The price label stays hidden until InitializePaymentMinigame or ResetState decides
		// between price and spin label.
		sfx = new ExtraBonusMinigameSFX(GameController.GetCurrentScene().CurrentShouter);

		LabelPrice.Map(l => l.SetActive(false));
	}

	protected override void OnStart ()
	{
		// Touching spin only raises OnAction, and the Minigame subscriber decides whether the bet
		// can be paid and starts the request; a lobby scene is also told to change its roulette
		// widget state.
		Roulette.SpinButton.OnTouched += delegate (Button button) 
		{
			TriggerOnAction();

			BaseLobbyScene scene = Node.CurrentScene as BaseLobbyScene;

			if (scene != null)
			{
				scene.ChangeRouletteWidgetState();
			}
			
		};
		Roulette.OnEndedSpinning += OnRouletteEndedSpinning;

		RewardObject.SetActive(false);
		SpinButtonParticles.SetActive(false);

		// Payment roulettes switch to their own music here, and OnDie restores the background
		// music.
		if(Minigame.IsPaymentRoulette)
		{
			sfx.SetMinigameBackgroundMusic();
		}
	}

	protected override void OnDie ()
	{
		sfx.RestoreBackgroundMusic();
	}
	
	public override void InitializeAvailableBets (AvailableBetWrapper defaultBet, AvailableBetWrapper[] bets)
	{
		// Both arguments are ignored and bet index 0 is always selected, which makes
		// Minigame.OnUserSelectedBet fetch that bet's benefits and pass them to SetBenefits.
		TriggerOnBetSelected(0, false);
	}
	
	public override void SetReward (MinigameReward reward)
	{
		this.reward = reward;
		
		int rewardIndex = GetIndexOfReward(reward);
		
		tk2dSprite iconSprite = GetChildSprite("SpriteIconPrize");
		tk2dTextMesh description = GetChildLabel("LabelPrizeValor");

		// The close button and both labels are hidden while the wheel turns toward the prize, and
		// ResetState shows them again.
		ButtonClose.Map(b => b.gameObject.SetActive(false));
		LabelSpin.Map(l => l.SetActive(false));
		LabelPrice.Map (l => l.SetActive (false));
		
		BenefitWrapper benefit = this.benefits.Benefits[rewardIndex];
		
		switch(benefit.BenefitType)
		{
			case BenefitWrapper.BenefitTypes.COINS:
			
				iconSprite.SetSprite("Benefit_coin");
			
				break;
			
			case BenefitWrapper.BenefitTypes.CREDITS:
			
				iconSprite.SetSprite("Benefit_credit");
			
				break;
			
			case BenefitWrapper.BenefitTypes.ITEM:

				// Items show their short description and use count, e.g. a MaxUses of 3 gives
				// "<description> x3"; only the first equipment type chooses the icon.
				description.text = string.Format("{0} x{1}", benefit.Item.Translated.ShortDescription, benefit.Item.MaxUses);
			
				switch(benefit.Item.EquipmentTypesApiRest[0].Type)
				{
					case EquipmentTypeApiRest.TypeEnum.GiftCard:
						
						iconSprite.SetSprite("Benefit_item_card");
						
						break;
					
					case EquipmentTypeApiRest.TypeEnum.Pairs:
						
						iconSprite.SetSprite("Benefit_item_pairs");
						
						break;
					
					case EquipmentTypeApiRest.TypeEnum.Turbo:

						iconSprite.SetSprite("Benefit_item_turbo");

						break;
					
					case EquipmentTypeApiRest.TypeEnum.Unsupported:

						iconSprite.SetSprite("Benefit_item_generic");

						break;
				}
			
				break;
			
			case BenefitWrapper.BenefitTypes.POINTS:
			
				iconSprite.SetSprite("Benefit_points");
			
				break;
			
			case BenefitWrapper.BenefitTypes.UNSUPPORTED:
			
				iconSprite.SetSprite("Benefit_item_generic");
			
				break;
		}
		
		if(benefit.BenefitType != BenefitWrapper.BenefitTypes.ITEM)
		{
			description.text = benefit.Value.ToStringLocale();
		}
		
		Roulette.StopAtPrize(rewardIndex);
	}
	
	public override void InitializePaymentMinigame(CurrencyPack pack)
	{
		LabelSpin.Map(l => l.SetActive(Minigame.HasTicket()));
		LabelPrice.Map(l => l.SetActive(!Minigame.HasTicket()));

		LabelPrice.text = pack.FormatPrice;
		
		for(int i = 0; i < SpriteBounds.Count; i++)
		{
			SpriteBounds[i].SetSprite("boundsB");
		}

		// Slices 0 and 6 get SetBestSlice with different arguments, and every other slice takes
		// the payment colours for all three states. Each slice is then reset so the new look is
		// applied.
		for(int i = 0; i < Slices.Count; i++)
		{
			switch(i)
			{
				case 0:
					Slices[i].SetBestSlice(1);
					break;

				case 6:
					Slices[i].SetBestSlice(2);
					break;

				default:
					Slices[i].SetVipTextPreset(false);
					Slices[i].NormalColor = PaymentSliceColors;
					Slices[i].CurrentColor = PaymentSliceColors;
					Slices[i].SelectedColor = PaymentSliceColors;
					break;
			}

			Slices[i].ResetSlice();
		}

		for(int i = 0; i < SeparationSprites.Count; i++)
		{
			SeparationSprites[i].color = ColorSeparation;
		}
		
		for(int i = 0; i < KnobShineSprite.Count; i++)
		{
			KnobShineSprite[i].color = ColorShine;
		}

		// Channels are written as byte values divided by 255 because Unity colours use the 0 to 1
		// range.
		FlipperSprite.color = new Color(255f/255f, 183f/255f, 0f/255f, 1f/1f);
	}
	
	void OnRouletteEndedSpinning ()
	{
		RewardObject.SetActive(true);
		
		SpinButtonParticles.SetActive(false);
		
		TriggerOnRewardShown();
		
		sfx.PlayStopSpin();
		sfx.PlayPrizeWon(this.reward);
	}
	
	int GetIndexOfReward (MinigameReward reward)
	{
		// Benefits are matched by Id against the prize Id, and -1 comes back when none matches.
		for(int i = 0; i < this.benefits.Benefits.Length; i++)
		{
			BenefitWrapper benefit = this.benefits.Benefits[i];

			if(benefit.Id == reward.Prize.Id)
			{
				return i;
			}
		}
		
		return -1;
	}
	
	public override void SetRewardVisible (bool visible)
	{

	}
	
	public override void SetError (MinigameErrors error)
	{

	}
	
	public override void SetErrorVisible (bool visible)
	{

	}
	
	public override void SetInteractable (bool interactable)
	{
		if(interactable)
		{
			Roulette.SpinButton.Enable();
		}
		else
		{
			Roulette.SpinButton.Disable();
		}
	}
	
	public override void SetBenefits (BetBenefits benefits)
	{
		this.benefits = benefits;
		
		// The array stored back is the one Roulette.SetBenefits returns, so the index
		// GetIndexOfReward finds later in it is the one handed to Roulette.StopAtPrize.
		this.benefits.SetBenefits(this.Roulette.SetBenefits(benefits.Benefits));

		// The VIP label shows the largest benefit Value, e.g. values 100, 500 and 250 give 500.
		// Because the search starts from 0, an empty list or only non-positive values show 0.
		long vip = 0;

		for(int i = 0; i < this.benefits.Benefits.Length; i++)
		{
			if(this.benefits.Benefits[i].Value  > vip)
			{
				vip = this.benefits.Benefits[i].Value;
			}
		}

		LabelVipAmount.Map(l => l.text = vip.ToStringLocale());

		VipGroup.Map(gl => gl.LayoutLater());
	}
	
	public void StartSpinning()
	{
		this.Roulette.SpinRandom(5, 10);
		this.sfx.PlayStartSpin();
	}
	
	public override void ResetState ()
	{
		base.ResetState();
		
		ButtonClose.Map(b => b.gameObject.SetActive(true));
		
		RewardObject.SetActive (false);

		// A payment roulette without a ticket shows its price again; every other case brings back
		// the spin label.
		if(Minigame.IsPaymentRoulette && !Minigame.HasTicket())
		{
			LabelPrice.SetActive(true);
		}
		else
		{
			LabelSpin.SetActive(true);
		}

		Roulette.ResetState ();
	}
}
