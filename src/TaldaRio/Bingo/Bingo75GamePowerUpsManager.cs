/*
 * Builds three pools of power-up slot widgets (regular, store and pack) by spawning a prefab under
 * numbered placeholder children. On each update it assigns the player's power-ups to free slots in
 * list order. Entries unknown to the room cache, or created by another power-up, are skipped. Each
 * shown slot gets UpdatePowerUp with the round state and this manager, and leftover slots are
 * hidden. Tooltip requests act only on the regular pool.
 */
namespace TaldaRio.Bingo {
	using TaldaRio.Extensions;
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class Bingo75GamePowerUpsManager : Node {
		public string Bingo75GamePowerUpWidget;
		public string Bingo75BuyStorePowerUpWidget;
		public string Bingo75BuyPackPowerUpWidget;

		protected BingoGameClient bingoGameClient;

		/// <summary>
		/// Slot count for each pool; a count of 0 or less spawns nothing for that pool.
		/// </summary>
		public int MaxPowers = 3;
		public int MaxStorePowers;
		public int MaxPackPowers;
		/// <summary>
		/// When false, store power-ups outside the PACK category are never shown.
		/// </summary>
		public bool ShowStorePowerUps = true;

		private List<Bingo75GamePowerUpBase> powerUpsList;
		private List<Bingo75GamePowerUpBase> powerUpsStoreList;
		private List<Bingo75GamePowerUpBase> powerUpsPackList;

		protected override void OnAwake() {
			base.OnAwake();
			bingoGameClient = gameClient as BingoGameClient;
			InitPowerUps();
		}

		private void InitPowerUps() {
			powerUpsList = new List<Bingo75GamePowerUpBase>();
			powerUpsStoreList = new List<Bingo75GamePowerUpBase>();
			powerUpsPackList = new List<Bingo75GamePowerUpBase>();

			InitPowerUps(MaxPowers, "VirtualPowerUpPosition", Bingo75GamePowerUpWidget, powerUpsList);
			InitPowerUps(MaxStorePowers, "VirtualPowerUpStorePosition", Bingo75BuyStorePowerUpWidget, powerUpsStoreList);
			InitPowerUps(MaxPackPowers, "VirtualPowerUpPackPosition", Bingo75BuyPackPowerUpWidget, powerUpsPackList);
		}

		private void InitPowerUps(int numPowerUps, string parentBase, string widgetName, List<Bingo75GamePowerUpBase> list) {
			// A skipped pool keeps an empty list, and the update and hide loops go over it without
			// change.
			if (numPowerUps <= 0) return;

			GameObject widgetTemplate = null;

			// The loop below instantiates whatever widgetTemplate the load callback assigned.
			PrefabSpawner.Load(BingoGameClient.GenerateResourcePath(widgetName), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), obj => widgetTemplate = obj);

			for (int i = 0; i < numPowerUps; ++i) {
				// Placeholders are numbered from 1, so MaxPowers 3 uses VirtualPowerUpPosition1 to
				// VirtualPowerUpPosition3; a missing placeholder is skipped, which leaves the list
				// shorter than the count.
				GameObject powerUpParent = GetChildGameObject($"{parentBase}{i + 1}");

				if (powerUpParent != null) {
					var powerUpItem = PrefabSpawner.Instantiate(widgetTemplate, powerUpParent.transform);
					list.Add(powerUpItem.GetComponent<Bingo75GamePowerUpBase>());
					// Spawned slots start hidden until an update fills them.
					powerUpItem.SetActive(false);
				}
			}
		}

		virtual public void UpdatePowerUps(List<Bingo75PlayerPowerUp> playerPowerUps, string state, bool waitingForPowerUp) {
			// Builds the pools here when an update arrives before OnAwake has created them.
			if (powerUpsList == null) {
				InitPowerUps();
			}

			int numPower = 0, numStorePowers = 0, numPackPowers = 0;

			if (playerPowerUps != null && playerPowerUps.Count > 0) {
				for (int i = 0; i < playerPowerUps.Count; ++i) {
					Bingo75PowerUp powerUp = null;
					if (bingoGameClient.GetCachedRoomPowerUps().ContainsKey(playerPowerUps[i].Uid)) {
						powerUp = bingoGameClient.GetCachedRoomPowerUps()[playerPowerUps[i].Uid];
					}

					if (powerUp != null && string.IsNullOrEmpty(playerPowerUps[i].CreatedByPowerUp)) {
						// Non-store power-ups always qualify; store ones need Active and either
						// ShowStorePowerUps or the PACK category.
						if (!powerUp.StorePowerUp || ((ShowStorePowerUps || powerUp.Category == "PACK") && playerPowerUps[i].Active)) {
							// The PACK category routes to the pack pool first, then to the store
							// or regular pool. A counter advances only when a slot exists, so with
							// MaxPowers 3 a fourth regular power-up is dropped.
							Bingo75GamePowerUpBase powerUpBase = powerUp.Category == "PACK" ?
								(powerUpsPackList.InRange(numPackPowers) ? powerUpsPackList[numPackPowers++] : null) :
								(powerUp.StorePowerUp ?
									(powerUpsStoreList.InRange(numStorePowers) ? powerUpsStoreList[numStorePowers++] : null) :
									(powerUpsList.InRange(numPower) ? powerUpsList[numPower++] : null));

							if (powerUpBase != null) {
								powerUpBase.UpdatePowerUp(playerPowerUps[i], state, waitingForPowerUp, this);

								if (!powerUpBase.IsActive) {
									powerUpBase.SetActive(true);
								}
							}
						}
					}
				}
			}

			// Slots left unfilled this update are hidden; Map skips a null or missing entry.
			for (int i = numPower; i < MaxPowers; ++i) GetPowerUp(powerUpsList, i).Map(o => o.SetActive(false));
			for (int i = numStorePowers; i < MaxStorePowers; ++i) GetPowerUp(powerUpsStoreList, i).Map(o => o.SetActive(false));
			for (int i = numPackPowers; i < MaxPackPowers; ++i) GetPowerUp(powerUpsPackList, i).Map(o => o.SetActive(false));
		}

		private Bingo75GamePowerUpBase GetPowerUp(List<Bingo75GamePowerUpBase> list, int pos) {
			return list.InRange(pos) ? list[pos] : null;
		}

		/// <summary>
		/// Disables every slot in all three pools, hidden ones included.
		/// </summary>
		virtual public void DisablePowerUps() {
			for (int i = 0; i < powerUpsList.Count; ++i)
				powerUpsList[i].Enable(false);

			for (int i = 0; i < powerUpsStoreList.Count; ++i)
				powerUpsStoreList[i].Enable(false);

			for (int i = 0; i < powerUpsPackList.Count; ++i)
				powerUpsPackList[i].Enable(false);
		}

		public virtual void ShowTooltip(Bingo75PowerUp powerUp) {
			for (int i = 0; i < powerUpsList.Count; ++i) {
				var powerUpBase = powerUpsList[i].GetPowerUp();
				if (powerUpBase != null) {
					if (powerUpBase.Uid.Equals(powerUp.Uid)) {
						// Toggles the matching slot's tooltip and closes any other open one; store
						// and pack slots are left alone.
						powerUpsList[i].ShowTooltipBox();
					} else {
						if (powerUpsList[i].IsTooltipOpen()) {
							powerUpsList[i].HideTooltipBox();
						}
					}
				}
			}
		}

		public virtual void HideAllTooltips() {
			for (int i = 0; i < powerUpsList.Count; ++i) {
				if (powerUpsList[i].IsTooltipOpen()) {
					powerUpsList[i].HideTooltipBox();
				}
			}
		}
	}
}
