/*
 * Drives step-by-step tutorial popups. Each public Open method logs an analytics show event, stops
 * any running tutorial coroutine and starts OpenTutorial with its own step data list. OpenTutorial
 * waits for the step's delay, finds the named scene objects, runs a per-step callback and opens
 * the generic tutorial popup over them. The callbacks attach touch handlers to the found objects;
 * a handler closes the popup and calls the same Open method with the next step, so each sequence
 * advances only when the user touches something. Several steps set a BingoUserSettings flag to
 * mark a tutorial as seen.
 */
using System;
using System.Collections;
using Bingo;
using Bingo.Settings;
using Facebook.Unity;
using TaldaRio;
using TaldaRio.Analytics;
using TaldaRio.Extensions;
using UnityEngine;

public class BingoTutorialUtils : Node
{
	[SerializeField]
	public TutorialDataList LobbyTutorialData;

	[SerializeField]
	public TutorialDataList RookieRoomTutorialData;

	[SerializeField]
	public TutorialDataList BetsTutorialData;

	[SerializeField]
	public TutorialDataList NewbieGamesTutorialData;

	[SerializeField]
	public TutorialDataList LobbyExtraFeaturesData;


	/// <summary>
	/// Holds the single tutorial coroutine that may run; every Open method stops it first, so a new
	/// step never overlaps a pending one.
	/// </summary>
	private Coroutine currentTutorialCoroutine;

	public void OpenLobbyTutorial(string[] highlightedObj, int step)
	{
		if (currentTutorialCoroutine != null)
		{
			StopCoroutine(currentTutorialCoroutine);
		}

		UIAnalyticsEventBuilder builder = new UIAnalyticsEventBuilder();
		builder.SetUIAction(UIAction.SHOW);
		builder.SetUIType(UIType.TUTORIAL);
		builder.SetUITime(global::TaldaRio.Analytics.UITime.NONE);
		builder.SetWidgetName("Lobby_Tutorial");
		builder.SetObjectDesc("Step {0}".Fmt(step));
		TalsavikAnalytics.Instance.RegisterUIEvent(builder.Build());

		// The country flags are read here and captured, so the step 0 handler, which runs later,
		// can pick the room to highlight in step 1.
		bool isIt = (gameClient.Player.UserVariables.Country.Equals("IT"));
		bool isFr = (gameClient.Player.UserVariables.Country.Equals("FR"));
		bool isDe = (gameClient.Player.UserVariables.Country.Equals("DE"));
		bool isPt = (gameClient.Player.UserVariables.Country.Equals("PT"));
		bool isBr = (gameClient.Player.UserVariables.Country.Equals("BR"));


		currentTutorialCoroutine = StartCoroutine( OpenTutorial(highlightedObj, step, LobbyTutorialData, (GameObject[] obj) =>
		{
			switch (step)
			{
				case 0: //Highlight START button

					TaldaRio.Button buttonStart = obj[0].GetComponent<TaldaRio.Button>();
					if (buttonStart != null)
					{
						// The flag is captured once per step 0 call. The handler stays subscribed,
						// so the flag stops a repeated touch from opening step 1 a second time.
						bool startTouched = false;
						buttonStart.OnTouched += delegate
						{
							if (startTouched) return;
							startTouched = true;
							ClosePopup<PopupBingoGenericTutorial>();

							// Italy, France, Germany, and Portugal or Brazil each map to their own
							// room object name; any other country gets "madrid". Example: country
							// "BR" gives "salvadordabahia".
							string highlighObj = (isIt) ? "pausacaffeit" :
												 (isFr) ? "paris" :
												 (isDe) ? "berlin" :
												 (isPt || isBr) ? "salvadordabahia" :
												  "madrid";
							OpenLobbyTutorial(new[] { highlighObj }, 1);
						};
					}
					break;

				case 1: //Highlight ROOM

					RoomCoverWidget roomWidget = obj[0].GetComponent<RoomCoverWidget>();
					if (roomWidget != null)
					{
						bool roomTouched = false;
						roomWidget.OnTouched += delegate
						{
							if (roomTouched) return;
							roomTouched = true;
							ClosePopup<PopupBingoGenericTutorial>();

							OpenLobbyTutorial(new[] {"ButtonJoinRoom"}, 2);
						};
					}
					break;

				case 2: //Highlight PLAY button

					TaldaRio.Button buttonJoinRoom = obj[0].GetComponent<TaldaRio.Button>();
					if (buttonJoinRoom != null)
					{
						buttonJoinRoom.OnTouched += delegate
						{
							// Last lobby step: touching PLAY only stops the tutorial coroutine and
							// opens no further step.
							if (currentTutorialCoroutine != null)
							{
								StopCoroutine(currentTutorialCoroutine);
							}
						};
					}
					break;
			}
		}));
	}

	public void OpenRookieTutorial(string[] highlightedObj, int step, Action preCloseAction = null)
	{
		if (currentTutorialCoroutine != null)
		{
			StopCoroutine(currentTutorialCoroutine);
		}

		UIAnalyticsEventBuilder builder = new UIAnalyticsEventBuilder();
		builder.SetUIAction(UIAction.SHOW);
		builder.SetUIType(UIType.TUTORIAL);
		builder.SetUITime(global::TaldaRio.Analytics.UITime.NONE);
		builder.SetWidgetName("Rookie_Tutorial");
		builder.SetObjectDesc("Step {0}".Fmt(step));
		TalsavikAnalytics.Instance.RegisterUIEvent(builder.Build());

		currentTutorialCoroutine = StartCoroutine(OpenTutorial(highlightedObj, step, RookieRoomTutorialData, (GameObject[] obj) =>
		{
			switch (step)
			{
				case 0: //Highlight desk of cards

					TaldaRio.Button buttonPlayNreset = obj[0].GetComponent<TaldaRio.Button>();
					if (buttonPlayNreset != null)
					{
						bool playTouched = false;
						buttonPlayNreset.OnTouched += delegate
						{
							if (playTouched) return;
							playTouched = true;
							// The lobby flag is set and saved before step 1 opens, so it stays
							// recorded even if the sequence stops later.
							BingoUserSettings.LobbyTutorialShown = true;
							GameClient.SaveUserSettings();

							ClosePopup<PopupBingoGenericTutorial>();

							// Step 1 highlights four objects, but OpenTutorial waits only on the
							// first one, "TimerClock".
							OpenRookieTutorial(new[] { "TimerClock", "LabelTimerTitle", "LabelLastResource",  "LabelTimer" }, 1);
						};
					}
					break;

				// Steps 1 and 2 attach no handlers here, so nothing in this class opens a later
				// rookie step.
				case 1: //Highlight cards being revealed
					break;

				case 2: //Highlight daubing
					break;
			}
		}, preCloseAction));
	}

	/// <summary>
	/// Unlike the other Open methods, this one takes its per-step callback from the caller, so the
	/// caller decides how each newbie step advances.
	/// </summary>
	public void OpenNewbieGamesTutorial(string[] highlightedObj, int step, Action<GameObject[]> postConfigAction = null, Action preCloseAction = null)
	{
		if (currentTutorialCoroutine != null)
		{
			StopCoroutine(currentTutorialCoroutine);
		}

		UIAnalyticsEventBuilder builder = new UIAnalyticsEventBuilder();
		builder.SetUIAction(UIAction.SHOW);
		builder.SetUIType(UIType.TUTORIAL);
		builder.SetUITime(global::TaldaRio.Analytics.UITime.NONE);
		builder.SetWidgetName("NewbieGame_Tutorial");
		builder.SetObjectDesc("Step {0}".Fmt(step));
		TalsavikAnalytics.Instance.RegisterUIEvent(builder.Build());

		currentTutorialCoroutine = StartCoroutine(OpenTutorial(highlightedObj, step, NewbieGamesTutorialData, postConfigAction, preCloseAction));
	}

	public void OpenBetsTutorial(string[] highlightedObjs, int step, Action preCloseAction = null)
	{
		if (currentTutorialCoroutine != null)
		{
			StopCoroutine(currentTutorialCoroutine);
		}

		UIAnalyticsEventBuilder builder = new UIAnalyticsEventBuilder();
		builder.SetUIAction(UIAction.SHOW);
		builder.SetUIType(UIType.TUTORIAL);
		builder.SetUITime(global::TaldaRio.Analytics.UITime.NONE);
		builder.SetWidgetName("Bets_Tutorial");
		builder.SetObjectDesc("Step {0}".Fmt(step));
		TalsavikAnalytics.Instance.RegisterUIEvent(builder.Build());

		currentTutorialCoroutine = StartCoroutine(OpenTutorial(highlightedObjs, step, BetsTutorialData, (GameObject[] objs) =>
		{
			switch (step)
			{
				case 0: //Highlight welcome message

					break;

				case 1: //Highlight room

					RoomCoverWidget roomCoverWidget = objs[0].GetComponent<RoomCoverWidget>();
					if (roomCoverWidget != null)
					{
						// A touch closes the popup and opens step 2. Steps 1 to 5 chain the same
						// way, and each one highlights the single object that the next step needs.
						roomCoverWidget.OnTouched += delegate
						{
							ClosePopup<PopupBingoGenericTutorial>();

							OpenBetsTutorial(new[] { "ButtonBuyMaxCards" }, 2);
						};
					}
					break;

				case 2: //Highlight MAX

					TaldaRio.Button buttonBuyMax = objs[0].GetComponent<TaldaRio.Button>();
					if (buttonBuyMax != null)
					{
						buttonBuyMax.OnTouched += delegate
						{
							ClosePopup<PopupBingoGenericTutorial>();

							OpenBetsTutorial(new[] { "ButtonKeepBeting" }, 3);
						};
					}
					break;

				case 3: //Highlight PLAY button

					TaldaRio.Button buttonKeepBeting = objs[0].GetComponent<TaldaRio.Button>();
					if (buttonKeepBeting != null)
					{
						buttonKeepBeting.OnTouched += delegate
						{
							ClosePopup<PopupBingoGenericTutorial>();

							// Steps 4 to 6 repeat the room, MAX and PLAY sequence of steps 1 to 3,
							// this time on the "madrid" room.
							OpenBetsTutorial(new[] { "madrid" }, 4);
						};
					}
					break;

				case 4: //Highlight ROOM

					RoomCoverWidget madridRoomCoverWidget = objs[0].GetComponent<RoomCoverWidget>();
					if (madridRoomCoverWidget != null)
					{
						madridRoomCoverWidget.OnTouched += delegate
						{
							ClosePopup<PopupBingoGenericTutorial>();

							OpenBetsTutorial(new[] { "ButtonBuyMaxCards" }, 5);
						};
					}
					break;

				case 5: //Highlight MAX

					TaldaRio.Button buttonMadridBuyMax = objs[0].GetComponent<TaldaRio.Button>();
					if (buttonMadridBuyMax != null)
					{
						buttonMadridBuyMax.OnTouched += delegate
						{
							ClosePopup<PopupBingoGenericTutorial>();

							OpenBetsTutorial(new[] { "ButtonJoinRoom" }, 6);
						};
					}
					break;

				case 6: //Highlight PLAY button

					TaldaRio.Button buttonMadridKeepBeting = objs[0].GetComponent<TaldaRio.Button>();
					if (buttonMadridKeepBeting != null)
					{
						buttonMadridKeepBeting.OnTouched += delegate
						{
							// Final bets step: marks the tutorial as seen and closes the popup
							// without opening another step; no SaveUserSettings call follows here.
							BingoUserSettings.BetsTutorialShown = true;

							ClosePopup<PopupBingoGenericTutorial>();
						};
					}
					break;
			}
		}, preCloseAction));
	}


	/// <summary>
	/// step defaults to 0, the daily bonus step; step 1 is the extra bonus step.
	/// </summary>
	public void OpenLobbyExtraFeaturesTutorial(string[] highlightedObj, int step = 0)
	{
		if (currentTutorialCoroutine != null)
		{
			StopCoroutine(currentTutorialCoroutine);
		}

		UIAnalyticsEventBuilder builder = new UIAnalyticsEventBuilder();
		builder.SetUIAction(UIAction.SHOW);
		builder.SetUIType(UIType.TUTORIAL);
		builder.SetUITime(global::TaldaRio.Analytics.UITime.NONE);
		builder.SetWidgetName("Lobby_ExtraFeatures_Tutorial");
		builder.SetObjectDesc("Step {0}".Fmt(step));
		TalsavikAnalytics.Instance.RegisterUIEvent(builder.Build());

		currentTutorialCoroutine = StartCoroutine(OpenTutorial(highlightedObj, step, LobbyExtraFeaturesData, (GameObject[] objs) =>
		{
			switch (step)
			{
				case 0: //Highlight Daily bonus button

					TaldaRio.Button dailyBonusButton = objs[0].GetComponent<TaldaRio.Button>();
					// The flag is set and saved as soon as the step opens, before any touch, so
					// the step counts as seen even if the player never taps the button.
					BingoUserSettings.DailyBonusTutorialShown = true;
					GameClient.SaveUserSettings();

					if (dailyBonusButton != null)
					{
						dailyBonusButton.OnTouched += delegate
						{
							ClosePopup<PopupBingoGenericTutorial>();
						};
					}
					break;

				case 1: //Highlight Extra bonus button

					TaldaRio.Button extraBonusButton = objs[0].GetComponent<TaldaRio.Button>();
					BingoUserSettings.ExtraBonusTutorialShown = true;
					GameClient.SaveUserSettings();

					if (extraBonusButton != null)
					{
						extraBonusButton.OnTouched += delegate
						{
							ClosePopup<PopupBingoGenericTutorial>();
						};
					}
					break;
			}
		}));
	}



	IEnumerator OpenTutorial(string[] highlightedObj, int step, TutorialDataList tutorialData, Action<GameObject[]> postConfigAction = null, Action preCloseAction = null)
	{
		// step indexes TutorialSteps directly, so it must lie within that list; WaitForSeconds
		// counts scaled game time.
		yield return new WaitForSeconds(tutorialData.TutorialSteps[step].OpenDelayTime);

		// Steps marked as having no highlighted objects pass a null array to the popup and skip
		// both the search and postConfigAction.
		if (tutorialData.TutorialSteps[step].NoHighlightedObjects)
		{
			OpenPopupUnique<PopupBingoGenericTutorial>("Bingo/Prefabs/Popups", delegate(PopupBingoGenericTutorial p)
			{
				p.Init(null, step, tutorialData, preCloseAction);
			});
		}
		else
		{
			GameObject[] obj = new GameObject[highlightedObj.Length];
			DateTime startTime = DateTime.Now;
			// The predicate is polled once per frame and looks up every name again on each poll.
			// Waiting ends once the first object exists or once more than three seconds have
			// passed since startTime. Example: if the first object appears after 1.2 s, waiting
			// ends then; if it never appears, waiting ends just past 3 s.
			yield return new WaitUntil(delegate
								{
					                  for (int i = 0; i < highlightedObj.Length; i++)
										  obj[i] = GetGameObject(highlightedObj[i]);
					                  return TimeUtils.TotalSeconds(DateTime.Now) - TimeUtils.TotalSeconds(startTime) > 3 || obj[0] != null;
								});

			// Only the first object decides success; the other entries may still be null when
			// postConfigAction receives the array.
			if (obj[0] != null)
			{
				if (postConfigAction != null)
				{
					// This runs before the popup opens, so the touch handlers are attached before
					// the popup shows.
					postConfigAction.Invoke(obj);
				}

				OpenPopupUnique<PopupBingoGenericTutorial>("Bingo/Prefabs/Popups", delegate(PopupBingoGenericTutorial p)
					{
						p.Init(obj, step, tutorialData, preCloseAction);
					});
			}
			else
			{
				// On timeout no popup is opened for this step, and ClosePopup is called for the
				// generic tutorial popup instead.
				ClosePopup<PopupBingoGenericTutorial>();
			}
		}
	}
}
