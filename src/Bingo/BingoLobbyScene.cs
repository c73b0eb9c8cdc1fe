/*
 * Bingo lobby scene. On awake it either removes the admin button or wires it to the admin menu,
 * and it caches the tutorial helper. On start it wires the store button and checks the extra-bonus
 * ticket inventory; if a ticket is held, it chains store, pack and minigame requests to open the
 * premium roulette popup. It also subscribes to tournament-finish and room-mode server messages.
 * Room modes decide which tutorial to show, and a finished tournament opens the end-of-tournament
 * popup for the local player.
 */
using Sfs2X.Entities.Data;
using TaldaRio;
using UnityEngine;
using System.Collections;
using System;
using Sfs2X.Protocol.Serialization;
using TaldaRio.Settings;
using TaldaRio.Scripts.Popups;
using Bingo.Settings;
using TaldaRio.Model.Store;
using TaldaRio.REST.Minigames;
using TaldaRio.Extensions;
using System.Linq;

namespace Bingo
{
	public class BingoLobbyScene : LobbyScene
	{
		public Button BingoAdminButton;
		public BingoLobbyButtonsConfiguration ButtonsConfiguration;
		
		private BingoTutorialUtils tutorialUtils;

		protected override void OnAwake ()
		{
			base.OnAwake ();
			// When the menu may not be shown, the button is destroyed if present. In the other
			// branch BingoAdminButton is used without a null check.
			if (!AdminMenu.CanShowMenuButton ()) {
				if (BingoAdminButton != null) {
					Utils.Destroy (BingoAdminButton.gameObject);
				}
			} else {
				BingoAdminButton.OnTouched = delegate(Button b) {
					BingoAdminMenu.Open ();
				};
			}

			// OnReceivedRoomModes uses tutorialUtils, so a BingoTutorialUtils is expected on this
			// same GameObject.
			tutorialUtils = GetComponent<BingoTutorialUtils>();
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			GetChildButton ("ButtonItemStore").Map (b => {
									b.OnTouched = delegate(Button bt) {
										                PopupStoreWebview.OpenWebview<PopupStoreWebview> (p => 
											                p.Init (null, false));
									};
			                });
			// Four requests run in sequence, each using the previous response. Inside them,
			// response[0] and its first FilterBenefits entry are indexed directly.
			StoreManager.Instance.RequestEquipmentTypeSummary(SettingsGroup<BingoGameServerSettings, BingoGameServerSettingsChangedEvent>.Instance.TicketExtraBonus, summary => {
				// Only the first inventory entry is checked, and only when it carries a currency
				// pack; otherwise no popup opens.
				if(summary.PlayerInventory != null && summary.PlayerInventory.Count > 0 && summary.PlayerInventory[0].Item.CurrencyPack != null){
					PacksManager.Instance.RequestPackByUId(summary.PlayerInventory[0].Item.CurrencyPack.Uid, response => {		
							MinigameApiRequests.GetMinigameConfigWithTicket(response[0].FilterBenefits[0].Benefit.Item.Id, (config) => {
							OpenPopup<PopupDailyBonusRoulette>(premiumRoulette => {
								premiumRoulette.Init(config, summary.PlayerInventory[0], response[0], SettingsGroup<BingoGameServerSettings, BingoGameServerSettingsChangedEvent>.Instance.TicketExtraBonus);
							});
						});
					});

				}
			}, error => {
				Debug.LogError (error);
			});
		}

		protected override void RegisterServerCommands() {
			base.RegisterServerCommands();
			SubscribeToServerExtension("bingoTournament.finish", OnReceivedTournamentFinish);
			SubscribeToServerExtension("room.modes", OnReceivedRoomModes);
		}

		private void OnReceivedRoomModes(ISFSObject obj) {
			var modesArray = obj.GetBoolArray("rookies", new bool[0]);
			var rookies = modesArray.ToList();
			var client = (gameClient as BingoGameClient);
			var isReturningFromGame = GameController.Instance.PreviousSceneType == Scene.SceneType.Game;

			// A player with zero games played has the lobby tutorial flag reset, so the tutorial
			// is shown on every lobby visit until the first game. After that the flag is set once
			// and saved.
			if (gameClient.Player.UserVariables.GamesPlayed == 0) {
				BingoUserSettings.LobbyTutorialShown = false;
			} else if (!BingoUserSettings.LobbyTutorialShown){
				BingoUserSettings.LobbyTutorialShown = true;
				GameClient.SaveUserSettings ();
			}

			if (!BingoUserSettings.LobbyTutorialShown) {
				// Italian players ("IT") are pointed at ButtonTombola; everyone else is pointed at
				// ButtonBingo90.
				string pointerButtonUid = !gameClient.Player.UserVariables.Country.Equals("IT") ? "ButtonBingo90" : "ButtonTombola";
				tutorialUtils.OpenLobbyTutorial(new string[] { pointerButtonUid }, 0);
			} else if (!BingoUserSettings.BetsTutorialShown) {
				//check lobby reopening
				if (isReturningFromGame && TaldaRio.Prefs.Get<bool>("IsFeatureBuyCardsFromLobbyActive", false, false, false) && client.LastGameMode.Name.Equals("bingo")) {
					tutorialUtils.OpenBetsTutorial(null, 0, ()=> {
						tutorialUtils.OpenBetsTutorial(new string[] { "friends" }, 1);
					});
				}
			}
		}

		private void OnReceivedTournamentFinish(ISFSObject obj)
		{
			var tournament = SFSObjectWrapper<BingoTournament>.CreateOrNull (obj.GetObject ("tournament"));
			var winners = SFSObjectWrapper<BingoTournamentPlayer>.CreateFromArray (obj.GetSFSArray ("winners"));
			var ranking = SFSObjectWrapper<BingoTournamentPlayer>.CreateFromArray (obj.GetSFSArray ("ranking"));

			// isWinner is true only when the player is found among winners; otherwise ranking is
			// searched. The player may stay null and is passed to Init as is.
			var player = winners.Find (w => w.Id == gameClient.GetPlayerTalsavikId ());
			bool isWinner = player != null;
			if (player == null) {
				player = ranking.Find (r => r.Id == gameClient.GetPlayerTalsavikId ());
			}

			// Any open end-of-tournament popup is closed first, so new results replace it.
			ClosePopup<PopupBingoEndTournament> ();
			OpenPopup<PopupBingoEndTournament> ("Bingo/Prefabs/Popups", p => {
				p.Init (player, isWinner);
			});
		}

		/// <summary>
		/// Special offer content is ignored in this lobby.
		/// </summary>
		public override void ConfigureSpecialOffer(System.Collections.Hashtable content) {
		}

		protected override void InitFilters() {
			BingoUserFiltersManager.Instance.InitFilters ();
		}

		/// <summary>
		/// TimeSpan.Hours excludes whole days: 1h 5m 9s gives "01:05:09", while 26 hours shows "02"
		/// as hours.
		/// </summary>
		private string GetTimeFormatted (TimeSpan time) {			
			return string.Format ("{0}:{1}:{2}", time.Hours.ToString ("D2"), time.Minutes.ToString ("D2"), time.Seconds.ToString ("D2"));
		}

		/// <summary>
		/// This follows the same chain as the inventory-ticket path in OnStart, but passes null
		/// instead of an inventory entry to the roulette.
		/// </summary>
		public override void OpenVipRoulette(int itemId) {
			StoreManager.Instance.RequestItemById(itemId, item => {
				PacksManager.Instance.RequestPackByUId(item.CurrencyPack.Uid, response => {		
					MinigameApiRequests.GetMinigameConfigWithTicket(response[0].FilterBenefits[0].Benefit.Item.Id, (config) => {
						OpenPopup<PopupDailyBonusRoulette>(premiumRoulette => {
							premiumRoulette.Init(config, null, response[0], SettingsGroup<BingoGameServerSettings, BingoGameServerSettingsChangedEvent>.Instance.TicketExtraBonus);
						});
					});
				});	
			}, error => {
				PSLog.L(CommonLogCategories.RESTClient).Invoke(PSLog.Format("Error requiesting item id: {0}", error));
			});
		}

		protected override bool HasMenuMetroButton() {
			return false;
		}
	}
}
