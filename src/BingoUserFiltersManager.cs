/*
 * Requests user filter results from the server and keeps them for tips and for the
 * buy-cards-from-lobby feature. InitFilters first requests every distinct filter id named by game
 * and lobby tips. It then requests the buy-cards filter list, evaluates it and stores the on or
 * off result in Prefs under IS_BUYCARDS_ENABLED. Both requests run through callbacks, so the
 * properties stay unset until a success arrives, and errors leave them unchanged.
 */
using Bingo;
using Bingo.Settings;
using TaldaRio;
using TaldaRio.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BingoUserFiltersManager : SingletonDefault<BingoUserFiltersManager> {

	public const string IS_BUYCARDS_ENABLED = "IsFeatureBuyCardsFromLobbyActive";
	
	public List<UserFilterModel> UserFiltersForTips { get; private set; }
	public List<UserFilterModel> UserFiltersForBuyCardsFromLobby { get; private set; }
	public bool AllFiltersForBuyCardsFromLobbyMet { get; private set; }

	#region <Methods>

	public void InitFilters() {
		InitUserFiltersForTips();
		InitUserFiltersForBuyCardsFromLobby();
	}

	private void InitUserFiltersForTips() {

		List<string> filtersToCheck = new List<string>();

		for (int i = 0; i < BingoTipsServerSettings.Game.Length; i++) {
			// The null check sits in the loop condition, so tips without filters add nothing.
			for (int j = 0; BingoTipsServerSettings.Game[i].Filters != null && j < BingoTipsServerSettings.Game[i].Filters.Length; j++) {
				string filter = BingoTipsServerSettings.Game[i].Filters[j];
				if (!filtersToCheck.Contains(filter)) {
					filtersToCheck.Add(filter);
				}
			}
		}
		for (int i = 0; i < BingoTipsServerSettings.Lobby.Length; i++) {
			for (int j = 0; BingoTipsServerSettings.Lobby[i].Filters != null && j < BingoTipsServerSettings.Lobby[i].Filters.Length; j++) {
				string filter = BingoTipsServerSettings.Lobby[i].Filters[j];
				if (!filtersToCheck.Contains(filter)) {
					filtersToCheck.Add(filter);
				}
			}
		}

		// Errors are ignored here, so UserFiltersForTips stays null until a request succeeds.
		GetFilters(filtersToCheck, (filterList) => {
			UserFiltersForTips = filterList;
		}, (error) => { });
	}

	public void InitUserFiltersForBuyCardsFromLobby() {
		GetFilters(BingoGameServerSettings.Instance.FilterBuyCardsFromLobby, (filterList) => {
			UserFiltersForBuyCardsFromLobby = filterList;

			bool allFiltersValid = true;
			// The filters are met only when at least one came back, exactly as many came back as
			// were requested, and each one is valid. For example, requesting two and receiving one
			// fails.
			if (UserFiltersForBuyCardsFromLobby.Count == 0 || BingoGameServerSettings.Instance.FilterBuyCardsFromLobby.Count != UserFiltersForBuyCardsFromLobby.Count) {
				allFiltersValid = false;
			}
			else {
				for (int i = 0; i < UserFiltersForBuyCardsFromLobby.Count; i++) {
					if (!UserFiltersForBuyCardsFromLobby[i].IsValid) {
						allFiltersValid = false;
					}
				}
			}
			AllFiltersForBuyCardsFromLobbyMet = allFiltersValid;

			// With the A/B test active, only players for whom TestABIsPlayerB is true qualify;
			// with it inactive, anyone can. Either way, BuyCardsFromLobby must be on and all
			// filters met.
			var ret = (BingoGameServerSettings.Instance.IsTestAbActive && PersistentSingleton<GameClient>.Instance.Player.UserVariables.TestABIsPlayerB() && BingoGameServerSettings.Instance.BuyCardsFromLobby && AllFiltersForBuyCardsFromLobbyMet)
					|| (!BingoGameServerSettings.Instance.IsTestAbActive && BingoGameServerSettings.Instance.BuyCardsFromLobby && AllFiltersForBuyCardsFromLobbyMet);
			Prefs.Set(BingoUserFiltersManager.IS_BUYCARDS_ENABLED, ret);
		}, (error) => {  });
	}

	public void GetFilters(List<string> filtersToCheck, System.Action<List<UserFilterModel>> onSuccess, System.Action<string> onError) {
		UserFiltersApiRequest.GetFilters(filtersToCheck, filters => {

			// A null payload becomes an empty ArrayList before wrapping, so onSuccess is still
			// called.
			if (filters == null) {
				filters = new ArrayList();
			}

			var filterList = SFSObjectWrapper<UserFilterModel>.CreateFromArray(filters);

			onSuccess.SafeInvoke(filterList);
		}, e => {
			onError.SafeInvoke(e);
			PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error receiving filters: {0}", e));
		});
	}

	#endregion
}
