/*
 * Keeps a player-level panel in step with the player's user variables. On start it subscribes to
 * the player's variables-updated event and refreshes once; on death it unsubscribes. Each refresh
 * writes the level, total points, points for the next level and the percentage into whichever
 * child labels were found on awake, and drives the level bar's shader alpha from that percentage.
 * It also remembers the last point total, so a later rise opens a currency-added popup for the
 * experience gained.
 */
using System;
using UnityEngine;
using TaldaRio.Extensions;

using Object = UnityEngine.Object;
using TaldaRio;

public class UserLevelInfoWidget : WidgetContainer
{
	tk2dTextMesh levelLabel;
	CustomShader levelBarShader;

	tk2dTextMesh labelTotalPoints;
	tk2dTextMesh labelNextLevel;
	tk2dTextMesh labelExpAdded;
	tk2dTextMesh labelExpPercentage;

	/// <summary>
	/// -1 means no total has been seen yet, so the first refresh only records the points and opens
	/// no popup.
	/// </summary>
	long cacheUserPoints = -1;

	public bool UseDefaultColors = true;
	
	protected override void OnAwake ()
	{
		base.OnAwake();
		levelLabel = GetChildLabel("levelStarLabel");
		labelExpPercentage = GetChildLabel("levelUpPercentage");

		labelTotalPoints = GetChildLabel("LabelTotalPoints");
		labelNextLevel = GetChildLabel("LabelNextLevel");
		labelExpAdded = GetChildLabel("LabelExpAdded");
	}

	protected override void OnStart ()
	{
		base.OnStart();
		if(labelExpAdded)
			labelExpAdded.SetActive(false);
		
		// Removing the handler before adding it keeps a single subscription even if OnStart runs
		// more than once.
		gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
		gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;

		OnUserVariablesUpdated(false);
	}

	protected override void OnDie()
	{
		if(gameClient != null)
			gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        base.OnDie();
    }

	protected virtual void OnUserVariablesUpdated(bool animate)
	{
		if(gameClient.Player.UserVariables == null || PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance == null || !gameClient.Player.NotifyVariablesUpdated)
			return;

		if(levelLabel)
			levelLabel.text = gameClient.Player.UserVariables.Level.ToString();

		// The shader is looked up once and then cached. While no "levelBarBar" sprite with a
		// CustomShader exists, it stays null and the lookup repeats on each refresh.
		levelBarShader = levelBarShader ?? (GetChildSprite("levelBarBar") ? GetChildSprite("levelBarBar").GetComponent<CustomShader>() : null);
		if(levelBarShader)
		{
			// NextLevelPct is divided by 100, so 45 becomes an _Alpha of 0.45.
			levelBarShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.NextLevelPct / 100f));
			if(UseDefaultColors)
			{
				levelBarShader.SetParam(new CustomShader.CustomParam("_FirstColor", CustomShader.ParamType.Color, new Color(132f/255f, 201f/255f, 252f/255f, 1f)));
				levelBarShader.SetParam(new CustomShader.CustomParam("_SecondColor", CustomShader.ParamType.Color, new Color(1f, 1f, 1f, 1f)));
			}
			levelBarShader.Dirty = true;
		}

		if(labelTotalPoints)
			labelTotalPoints.text = gameClient.Player.UserVariables.UserPoints.ToStringLocale();
		if(labelNextLevel)
			labelNextLevel.text = gameClient.Player.UserVariables.LevelPointsMax.ToStringLocale();

		if(this.cacheUserPoints != gameClient.Player.UserVariables.UserPoints)
			{
				// For example, a cache of 1200 and new points of 1350 open a popup for 150. A
				// drop, or the first read (cache -1), opens none, but the cache is still updated.
				bool changed = (cacheUserPoints != -1 && gameClient.Player.UserVariables.UserPoints - cacheUserPoints > 0);
				if(changed)
					gameClient.OpenPopupCurrencyAdded(CurrencyType.Exp, (int)(gameClient.Player.UserVariables.UserPoints - cacheUserPoints));
				cacheUserPoints = gameClient.Player.UserVariables.UserPoints;
			}

		if(labelExpPercentage)
			labelExpPercentage.text = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.NextLevelPct + "%";
	}

}
