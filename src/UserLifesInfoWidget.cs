/*
 * Shows the player's lives as hearts, taken on awake from under the grid layout and refreshed on
 * every user-variables update. Each heart's fill is set in quarters.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class UserLifesInfoWidget : WidgetContainer
{
	public GridLayout lifesGridLayout;

	WidgetLifeHeart[] lifeWidgets;

	protected override void OnAwake ()
	{
		base.OnAwake();
		if(lifesGridLayout != null)
			lifeWidgets = lifesGridLayout.GetComponentsInChildren<WidgetLifeHeart>(true);
	}

	protected override void OnStart ()
	{
		base.OnStart();
		gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
		gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;

		OnUserVariablesUpdated(false);
	}

	protected override void OnDie()
	{
		gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
		base.OnDie();
	}

	void OnUserVariablesUpdated(bool animate)
	{
		if(gameClient.Player.UserVariables == null || !gameClient.Player.NotifyVariablesUpdated)
			return;

		UpdateLifes(gameClient.Player.UserVariables.LivesContainer);
    }

	void UpdateLifes(LivesContainer livesContainer)
	{		
		int lifesComplete = livesContainer.LivesCompleteOrNot;

		for(int i = 0; i < livesContainer.MaxLives; i++)
		{
			float state = 1f;
			// With 3 complete lives and MaxLives 5, hearts 0 and 1 are full (state 1 → 4). Heart 2
			// gets the percentage until the next life, so 0.6 gives (int)(0.6/0.25) = 2; a
			// percentage of 0 leaves it full. Hearts 3 and 4 get 0.
			if(i == lifesComplete-1) {
				float lifePercentage = livesContainer.PercentageUntilNextLifeFloat();
				if(lifePercentage > 0)
					state = lifePercentage;
			}
			else if(i >= lifesComplete) {
				state = 0f;
			}

			// lifeWidgets must hold at least MaxLives hearts.
			lifeWidgets[i].SetActive(true);
			lifeWidgets[i].UpdateState((int)(state / .25f), false);
		}

		lifesGridLayout.LayoutLaterChildren(-1);
		lifesGridLayout.Layout();
	}

}
