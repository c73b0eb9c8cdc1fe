/*
 * Fills the in-game info popup from room state: the title, round counter, game type and bag
 * amount. It also decides which of the close, away, ranking and pawn-toggle controls show, based
 * on the game client and the current GameScene's feature flags. The ranking button opens
 * PopupGameRanking with the player boxes found when Init ran.
 */
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Variables;
using System.Collections.Generic;
using UnityEngine;
using Settings = TaldaRio.Settings;

public class PopupGameInfo : Popup
{
	public void Init(bool fast, bool pairs, bool special, long bag)
	{
		var labelType = GetChildLabel("LabelTypeValue");
		var labelBag = GetChildLabel("LabelBagValue");
		var labelTitle = GetChildLabel("LabelTitle");
		
		if (gameClient.FeaturesGameModes())
		{
			var mode = Locales.Instance.Get("MiniGameInfo.mode");
			var nameMode = Locales.Instance.Get(gameClient.LastGameMode.LocaleKey);
			labelTitle.text = mode + ": " + nameMode;
		}
		else
		{
			labelTitle.text = Locales.Instance.Get("PopupGameInfo.Title");
		}

		var gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as GameScene;

		var isRoundsGame = gameClient.IsRoundsGame();
		if (isRoundsGame)
		{
			var labelRound = GetChildLabel("LabelRoundValue");

			var numRounds = gameClient.GetRoomRounds();
			var roundVar = gameClient.GetRoomRoundResults();
			// The current round is one past the recorded round results, so two results in a
			// five-round room shows 3/5. Without that variable, WidgetButtonInfo.NumRound is used
			// instead.
			var currentRound = 1;
			if (roundVar != null)
			{
				currentRound = roundVar.GetSFSArrayValue().Count + 1;
			}
			else
			{
				currentRound = WidgetButtonInfo.NumRound;
			}

			labelRound.text = "" + currentRound + "/" + numRounds;
		}
		else
		{
			GetChildGameObject("RoundInfo").SetActive(false);
		}

		var type = Locales.GetInstance().Get("MiniGameInfo.typeNormal");
		// The first match wins: special beats fast-plus-pairs, which beats fast or pairs alone. If
		// none is set, the normal label stays.
		if (special)                type     = Locales.GetInstance().Get("MiniGameInfo.Special");
		else if (fast && pairs)     type     = Locales.GetInstance().Get("MiniGameInfo.typeFastPairs");
		else if (fast)              type     = Locales.GetInstance().Get("MiniGameInfo.typeTurbo");
		else if (pairs)             type     = Locales.GetInstance().Get("MiniGameInfo.typePairs");

		labelType.text = type;
		labelBag.text = bag.ToStringLocale();

		var btnClose = GetChildButton("ButtonClose");
		if (btnClose)
		{
			btnClose.OnTouched = _ => Close();
		}

		var btnAway = GetChildButton("ButtonAway");
		if (gameScene != null && gameScene.FeaturesAusentMode)
		{
			if (btnAway != null)
			{
				// This adds a handler with += instead of replacing OnTouched as the close button
				// does.
				btnAway.OnTouched += _ => Close();
			}
		}
		else if (btnAway != null)
		{
			btnAway.SetActive(false);
		}

        if (gameScene != null && gameScene.FeaturesGameRanking)
		{
		    var comp = GetChildGameObject("TogglePawnsMode");
		    if (comp != null)
		    {
		        comp.SetActive(false);
		    }
			var btnRanking = GetChildButton("ButtonRanking");
			var playerBoxes = new List<GameObject>();
			// Looks up PlayerBox0 to PlayerBox3 once, and the lambda below captures this list, so
			// the ranking shows the boxes that were active when Init ran.
			for (var i = 0; i < 4; i++)
			{
				var playerBox = GameObject.Find("PlayerBox" + i);
				if (playerBox != null && playerBox.IsActive())
				{
					playerBoxes.Add(playerBox);
				}
			}
			btnRanking.OnTouched = _ =>
			{
				OpenPopupUnique<PopupGameRanking>(p => p.Init(playerBoxes,
					gameScene.HasInvertedRankingSort, true, gameClient.GetRoomPairs()));
			};
			// Without away mode the away button is hidden, so the ranking button takes its
			// position.
			if (!gameScene.FeaturesAusentMode)
			{
				btnRanking.transform.position = btnAway.transform.position;
			}
		}
		else
		{
			var btnRanking = GetChildGameObject("ButtonRanking");
			if (btnRanking != null)
			{
				btnRanking.SetActive(false);
			}

			// The pawn toggle is hidden when the default server options do not set
			// no-personalization mode.
			if (!Settings.DefaultGameServerSettings.Options.FeaturesNoPersonalizationMode)
			{
				GetChildGameObject("TogglePawnsMode").Map(go =>
				{
					go.SetActive(false);
				});
			}
		}
	}
}
