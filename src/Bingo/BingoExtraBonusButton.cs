/*
 * Shows a lobby button for an extra bonus whose availability comes from Api.GetExtrabonus.
 * CheckForExtraBonus runs at Init and whenever the countdown ends. EnableExtraBonus then shows
 * either the enabled state with a tap handler, or the disabled state with a countdown to
 * NextCollect. A tap disables the button and opens a roulette popup; closing it runs the check
 * again. If the user played, an inventory lookup either opens a second roulette configured from a
 * ticket or knocks the extra bonus payment decision point.
 */
using TaldaRio;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.REST.Minigames;

namespace Bingo
{
	public class BingoExtraBonusButton : BingoLobbyButton
	{
		public GameObject EnabledLayer;
		public GameObject DisabledLayer;
		public tk2dTextMesh TimerLabel;
		public TimerWidget Timer;

		public override void Init(ButtonComponent buttonComponent)
		{
			base.Init(buttonComponent);
			CheckForExtraBonus();
		}

		/// <summary>
		/// The response is read only in the disabled branch. A null response gives the disabled
		/// look with no countdown.
		/// </summary>
		void EnableExtraBonus(bool enable, ExtrabonusResponseWrapper response)
		{
			if(enable)
			{
				if (IsNative)
				{
					EnabledLayer.SetActive(true);
					DisabledLayer.SetActive(false);
				}
				else
				{
					RemoteLayer.SetSpriteLocale(this.buttonConfig.GraphicResources.Path, null, null);
				}

				Enable();

				OnTouched = (_) => 
				{
					if (this.buttonConfig.GameUIComponentActionType == ButtonComponent.ActionType.DECISION_POINT)
					{
						//The button is action is deciding a decision point for a campaign
						CampaignManager.KnockDecisionPoint(buttonConfig.CampaignDecisionPoint.DecisionPoint,  null,  null);
						return;
					}

					// A tap is ignored while a roulette popup is already open.
					if (IsPopupOpen<PopupDailyBonusRoulette>())
					{
						return;
					}
					// The button stays disabled until the check run on popup close calls
					// EnableExtraBonus(true), which enables it again.
					Disable();
					OpenExtraBonusPopup();
				};

				Timer.enabled = false;
				TimerLabel.Map( (tk2dTextMesh l) => l.text = string.Empty );
			}
			else
			{
				if (IsNative)
				{
					EnabledLayer.SetActive(false);
					DisabledLayer.SetActive(true);
				}
				else
				{
					RemoteLayer.SetSpriteLocale(this.buttonConfig.GraphicResources.Path + "-disabled", null, null);
				}

				Disable();

				if(response != null)
				{
					Timer.DefaultTime = TimeUtils.CurrentTimeMillis();
					Timer.Init(TimerWidget.TimerMode.CountDown, TimeUtils.CurrentTimeMillis(), 
						response.NextCollect, TimerWidget.ProgressDirection.Right);
					Timer.enabled = true;

					Timer.OnEnd -= CheckForExtraBonus;
					// Removing before adding keeps one CheckForExtraBonus subscription per timer
					// end.
					Timer.OnEnd += CheckForExtraBonus;
				}
			}

		}

		void CheckForExtraBonus()
		{
			Api.GetExtrabonus( new RestAPiCallback<ExtrabonusResponseWrapper>((success, response) => 
			{
				// A failed call and a null response are both treated as unavailable, with no
				// countdown.
				if (success && response != null)
				{
					if(response.CanCollect)
					{
						EnableExtraBonus(true, response);
					}
					else
					{
						EnableExtraBonus(false, response);
					}
				}
				else
				{
					EnableExtraBonus(false, null);
				}
			}));
		}

		void OpenExtraBonusPopup()
		{
			OpenPopup<PopupDailyBonusRoulette>((p) => 
			{
				p.Init(null);
				p.OnClosed += ((Popup pop) =>
				{
					// The availability check runs on every close, whether or not the user played.
					CheckForExtraBonus();
					if(p.RoulettePrefab.Minigame.UserHasPlayed)
					{
						Singleton<StoreManager, SingletonNoFeatures>.Instance.RequestEquipmentTypeSummary(Settings.BingoGameServerSettings.Instance.TicketExtraBonus, (summary) => 
						{
							// With a non-empty inventory, the first item's currency pack is
							// fetched. That pack's first filter benefit item id is used to get a
							// minigame config, and the premium roulette opens with the config, the
							// inventory item, the pack and the ticket setting. A null or empty
							// inventory goes to the payment decision point instead.
							if(summary.PlayerInventory != null && summary.PlayerInventory.Count > 0)
							{
								Singleton<PacksManager, SingletonNoFeatures>.Instance.RequestPackByUId(summary.PlayerInventory[0].Item.CurrencyPack.Uid, (packs) => 
								{
									MinigameApiRequests.GetMinigameConfigWithTicket( packs[0].FilterBenefits[0].Benefit.Item.Id, delegate(ConfigMinigameResponseWrapper config)
									{
										OpenPopup<PopupDailyBonusRoulette>((premiumRoulette) =>
										{
											premiumRoulette.Init(config, summary.PlayerInventory[0], packs[0], Bingo.Settings.BingoGameServerSettings.Instance.TicketExtraBonus);
										});
									});
								});
							}
							else
							{
								CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.OPEN_EXTRA_BONUS_PAYMENT, null, null);
							}
						}, (error) => Debug.LogError(error));
					}
				});
			});
		}
	}
}
