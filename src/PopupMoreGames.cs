/*
 * Fills the more-games popup with one MoreGamesWidget for each listed game that has an Android
 * entry, is not the running game and has a localized description, then lays out the grid.
 */
using System.Collections;
using TaldaRio;
using UnityEngine;

public class PopupMoreGames : Popup
{
	public GameObject moreGamesWidgetPrefab;

	public void Init (ArrayList games)
	{
		var content = GetChildGameObject ("Content");

		var parentSprite = GetComponent<tk2dBaseSprite> ();
		GridLayout grid = content.GetComponent<GridLayout>();

		// Entries whose "android" value is not a string are skipped.
		for (int i = 0; i < games.Count; i++) {
			var gameProperties = games [i] as Hashtable;

			string gameApk = gameProperties["android"] as string;
			if (gameApk != null) {
				var gameName = gameProperties["gameName"].ToString();

				if (!TaldaRio.Extensions.MiscExt.EqualsIgnoreCase(gameName, ProjectSettings.GetGameName())) { // Excluyo la app actual
					var gameDescriptionKey = Locales.Instance.Get ("PopupMoreGames." + gameName);
					if (gameDescriptionKey != null) {
                                               
						var gameWidget = Instantiate (moreGamesWidgetPrefab);

						var mgw = gameWidget.GetComponent<MoreGamesWidget> ();
						// Each widget gets this popup's sprite and is then parented under Content,
						// so grid.Layout below positions it.
						mgw.Init (gameName, gameApk, parentSprite);

						gameWidget.transform.parent = content.transform;
					}
				}
			} 
		}

		Button bClose = GetChildButton ("ButtonClose");
        if (bClose)
            bClose.OnTouched = (_) => Close();

        grid.Layout ();
        UpdateSortingOrder ();
	}

	public override void IntroTween()
	{
		// The intro drops the popup from y = -1000 to the origin over one second; the outro moves
		// it back down in half a second and then destroys it.
		transform.position = new Vector3 (0, -1000, 0);
		NodeActionMoveTo tween = NodeActionMoveTo.Create (1f, Vector2.zero, false, Interpolator.Elastic06OutInst);
		RunAction (tween);
	}

	public override void OutroTween()
	{
		NodeActionMoveTo tween = NodeActionMoveTo.Create (0.5f, new Vector2 (0, -1000), false, Interpolator.Elastic06InInst);
		NodeActionInvoke callback = NodeActionInvoke.Create(() => Destroy(gameObject));
		NodeActionSequence t = NodeActionSequence.Create (new NodeAction[]{ tween, callback });

		RunAction (t);
	}

	private enum GameNames {
		bingo,
		parchis,
		domino,
		numbies,
		chupate,
		buraco,
		chinchon,
		wheeloffortune,
		locoslots
	}
}
