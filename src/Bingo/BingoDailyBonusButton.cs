/*
 * Drives a lobby button from the daily bonus status that DailyBonusManager returns. Init runs
 * CheckForDailyBonus, and its callback puts the button in one of two states. When the bonus can be
 * collected, the button is enabled and a tap opens the collect popup. Otherwise the button is
 * disabled and shows a countdown to the next collect time. When the countdown ends it checks
 * again, and a successful collect in the popup disables the button using the popup's result.
 */
using TaldaRio;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.REST.Minigames;

namespace Bingo
{
	public class BingoDailyBonusButton : BingoLobbyButton 
	{
		public tk2dTextMesh TimerLabel;
		public TimerWidget Timer;

		public override void Init(ButtonComponent buttonComponent)
		{
			base.Init(buttonComponent);
			CheckForDailyBonus();
		}
		
		void EnableDailyBonusButton(DailyBonusModel status)
		{
			// Stops the countdown left over from an earlier disabled state, so no stale time shows
			// while the bonus can be collected.
			Timer.enabled = false;
			TimerLabel.text = string.Empty;

			Enable();
			// Native buttons switch child objects; otherwise the remote layer tries the localized
			// sprite and falls back to the plain one if that fails.
			if (IsNative)
			{
				GetChildGameObject("Disabled").SetActive(false);
				GetChildGameObject("Enabled").SetActive(true);
			}
			else
			{
				RemoteLayer.SetSpriteLocale(this.buttonConfig.GraphicResources.Path, null, (success) => 
				{
					if(!success)
					{
						RemoteLayer.SetSprite(this.buttonConfig.GraphicResources.Path, null);
					}
				});
			}

			// The handler is assigned, not added, so enabling again replaces it instead of
			// stacking taps. It captures the status passed in here.
			OnTouched = delegate(Button _) 
			{
				// A configured campaign decision point takes priority, and the popup is not
				// opened.
				if (this.buttonConfig.GameUIComponentActionType == ButtonComponent.ActionType.DECISION_POINT)
				{
					//The button is action is deciding a decision point for a campaign
					CampaignManager.KnockDecisionPoint(buttonConfig.CampaignDecisionPoint.DecisionPoint,  null,  null);
					return;
				}
				this.OpenPopupUnique<PopupBingoDailyBonus>("Bingo/Prefabs/Popups", (p) =>
				{
					p.Init(status, (bool collected, DailyBonusModel result) => 
					{
						if (collected)
						{
							DisableDailyBonusButton(result);
						}
					});
				});
			};
		}

		void DisableDailyBonusButton(DailyBonusModel status)
		{
			Disable();
			if (IsNative)
			{
				GetChildGameObject("Disabled").SetActive(true);
				GetChildGameObject("Enabled").SetActive(false);
			}
			else
			{
				// The disabled art uses the same path plus a suffix, so a path "x" becomes
				// "x-disabled".
				RemoteLayer.SetSpriteLocale(this.buttonConfig.GraphicResources.Path + "-disabled", null, (success) => 
				{
					if(!success)
					{
						RemoteLayer.SetSprite(this.buttonConfig.GraphicResources.Path + "-disabled", null);
					}
				});
			}

			// A null status leaves the button disabled with no countdown running.
			if (status != null)
			{
				Timer.DefaultTime = TimeUtils.CurrentTimeMillis();
				// Counts down in milliseconds from the current time to status.NextCollect.
				Timer.Init(TimerWidget.TimerMode.CountDown, TimeUtils.CurrentTimeMillis(), 
					status.NextCollect, TimerWidget.ProgressDirection.Right);
				Timer.enabled = true;

				// Removing before adding keeps a single CheckForDailyBonus subscription, even when
				// the button is disabled more than once.
				Timer.OnEnd -= CheckForDailyBonus;
				Timer.OnEnd += CheckForDailyBonus;
			}
		}

		void DailyBonusCollected(bool collected, DailyBonusModel status)
		{
			if (collected)
			{
				DisableDailyBonusButton(status);
			}
		}

		void CheckForDailyBonus()
		{
			// Errors are only logged, so the button keeps whatever state it already had.
			Singleton<DailyBonusManager, SingletonNoFeatures>.Instance.GetDailyBonusStatus((status) => 
			{
				if (status.RecollectionInfo.CollectAvailable)
				{
					EnableDailyBonusButton(status);
				}
				else
				{
					DisableDailyBonusButton(status);
				}
			}, (error) => 
			{
				Debug.LogError(error);
			});
		}
	}
}
