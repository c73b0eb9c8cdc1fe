/*
 * Picks a random localized tip for the lobby or the game and marks each pick as shown so tips
 * rotate. The search keeps unshown tips whose user filters all pass. If none remain, it clears
 * every HasBeenShown flag and filters again. It then drops tips outside the player's level range.
 * Both filter steps also mark rejected tips as shown, so they are skipped until the next reset.
 */
using Bingo;
using TaldaRio;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class BingoTipsManager : SingletonDefault<BingoTipsManager> {

	#region <Methods>
	public string GetGameTip() {
		return SearchForTip(BingoTipsServerSettings.Game);
	}

	public string GetLobbyTip() {
		return SearchForTip(BingoTipsServerSettings.Lobby);
	}

	private string SearchForTip(TipHash[] arrayToCheck) {
		var key = string.Empty;
		var tipsList = arrayToCheck.ToList();

		var keysWithValidKeyNotShown = tipsList.FindAll(tip => !tip.HasBeenShown);
		keysWithValidKeyNotShown = GetKeysWithValidFilters(keysWithValidKeyNotShown);
		// For example, with three tips, two shown and the third failing its filter, the list is
		// empty. All three flags are cleared and the tips are filtered again.
		if (keysWithValidKeyNotShown == null || keysWithValidKeyNotShown.Count == 0) {
			for (int i = 0; i < tipsList.Count; i++) {
				tipsList[i].HasBeenShown = false;
			}
			keysWithValidKeyNotShown = tipsList.FindAll(tip => !tip.HasBeenShown);
			keysWithValidKeyNotShown = GetKeysWithValidFilters(keysWithValidKeyNotShown);
		}
		// This runs after the reset, so if every remaining tip is out of level range the result is
		// empty. An empty string is then returned without a second reset.
		keysWithValidKeyNotShown = GetKeysWithinLevelRange(keysWithValidKeyNotShown);

		if (keysWithValidKeyNotShown != null && keysWithValidKeyNotShown.Count > 0) {
			var randomInt = Random.Range(0, keysWithValidKeyNotShown.Count);
			key = keysWithValidKeyNotShown[randomInt].KeyTranslate;
			keysWithValidKeyNotShown[randomInt].HasBeenShown = true;
		}

		return (!key.Equals(string.Empty) ? Locales.Instance.Get(key) : string.Empty);
	}

	private List<TipHash> GetKeysWithValidFilters(List<TipHash> keysToCheck) {
		var keysWithValidFilters = new List<TipHash>();
		for (int i = 0; i < keysToCheck.Count; i++) {
			var key = keysToCheck[i];
			if (key.Filters == null || key.Filters.Length < 1) {
				keysWithValidFilters.Add(key);
			}
			else {
				var allFilterAreValid = true;
				for (int j = 0; j < key.Filters.Length; j++) {
					var filterToCheck = key.Filters[j];
					if (BingoUserFiltersManager.Instance.UserFiltersForTips == null) {
						// If BingoUserFiltersManager has not loaded tip filters yet, returns the
						// tips accepted so far. Later tips are neither accepted nor marked shown.
						return keysWithValidFilters;
					}
					var filter = BingoUserFiltersManager.Instance.UserFiltersForTips.Find(f => f.UId == filterToCheck);
					if (filter == null || !filter.IsValid) {
						allFilterAreValid = false;
					}
				}
				if (allFilterAreValid) {
					keysWithValidFilters.Add(key);
				}
				else { //Set filter as Shown to check another key that its validated
					key.HasBeenShown = true;
				}
			}
		}
		return keysWithValidFilters;
	}

	private List<TipHash> GetKeysWithinLevelRange(List<TipHash> keysToCheck) {
		var keysWithinLevelRange = keysToCheck.FindAll(IsPlayerLevelInRange);
		var keysWithoutLevelRange = keysToCheck.FindAll(k => !IsPlayerLevelInRange(k));
		if (keysWithoutLevelRange != null) {
			for (int j = 0; j < keysWithoutLevelRange.Count; j++) {
				keysWithoutLevelRange[j].HasBeenShown = true;
			}
		}
		return keysWithinLevelRange;
	}

	private bool IsPlayerLevelInRange(TipHash keyToCheck) {
		return keyToCheck.MinLevel <= PersistentSingleton<GameClient>.Instance.Player.UserVariables.Level &&
				keyToCheck.MaxLevel >= PersistentSingleton<GameClient>.Instance.Player.UserVariables.Level;
	}

	#endregion
}
