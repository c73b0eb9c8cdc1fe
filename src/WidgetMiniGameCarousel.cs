/*
 * Shows the server's minigames one at a time, with left and right arrows stepping through the
 * list. The arrows stay hidden until the list arrives. The list is filtered to playable types, and
 * any change to the index setter redraws the carousel. Tapping the current image opens that
 * minigame, either as a native popup or through the webview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Minigame;
using TaldaRio.REST.Minigames;
using TaldaRio.Scripts.Popups;
using UnityEngine;
using Settings = TaldaRio.Settings;

public class WidgetMiniGameCarousel : Node
{
	private static readonly Enum LOG_CATEGORY = CommonLogCategories.HTTP;

	private const string LIST_URL = "/game/minigame/{0}/{1}/list";

	private List<MinigameModel> minigames;

	private int _index;

	private Button leftButton;

	private Button rightButton;

	private Button minigameButton;

	private RemoteSprite minigameSprite;

	private int index
	{
		get
		{
			return _index;
		}
		// Every assignment redraws the carousel. The arrow handlers depend on this to update the
		// image after ++ or --.
		set
		{
			_index = value;
			RefreshCarousel();
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
		Init();
	}

	private void Init()
	{
		leftButton = GetChildButton("LeftButton");
		rightButton = GetChildButton("RightButton");
		minigameButton = GetChildButton("MinigameButton");
		minigameSprite = GetChildWidget<RemoteSprite>("MinigameButton");
		leftButton.SetActive(false);
		rightButton.SetActive(false);
		// Request failures are only logged; the carousel stays with hidden arrows and its initial
		// state.
		MinigameApiRequests.GetMinigamesList(ParseMiniGames, delegate(string s)
		{
			UnityEngine.Debug.LogError(s);
		});
	}

	private void ParseMiniGames(string text)
	{
		PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, "Received minigames data: {0}", text));
		if (text == "{}")
		{
			PSLog.W(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, "Minigames came empty"));
			return;
		}
		Hashtable hashtable = text.FromJSONString();
		List<MinigameModel> list = MinigameModel.CreateFromArray(hashtable.GetList("minigames", new ArrayList()));
		// Extra-bonus, shoot and unsupported minigames are dropped before the carousel is shown.
		minigames = list.FindAll((MinigameModel m) => m.MinigameType != MinigameWrapper.MinigameType.EXTRA_BONUS && m.MinigameType != MinigameWrapper.MinigameType.SHOOT && m.MinigameType != MinigameWrapper.MinigameType.UNSUPPORTED);
		InitCarouselLogic();
	}

	private void InitCarouselLogic()
	{
		RefreshCarousel();
		// The index stays in range only because RefreshCarousel hides the left arrow at index 0
		// and the right arrow at the last entry. With 3 games at index 2, only the left arrow is
		// visible.
		leftButton.OnTouched += delegate
		{
			index--;
		};
		rightButton.OnTouched += delegate
		{
			index++;
		};
		minigameButton.OnTouched -= delegate
		{
			OpenMinigame();
		};
		minigameButton.OnTouched += delegate
		{
			OpenMinigame();
		};
	}

	private void OpenMinigame()
	{
		// The three minislots uids open a native popup when MinislotsNative is set. Otherwise they
		// open the webview with GameClient's MinigameUid, not the entry's own uid. Other uids,
		// including null, go straight to the webview.
		string uid = minigames[index].Uid;
		if (uid != null)
		{
			switch (uid)
			{
			case "minislots_v2_parchis":
			case "minislots_v2":
			case "minislots":
				if (Settings.DefaultGameServerSettings.Options.MinislotsNative)
				{
					OpenPopupMiniGame(uid);
				}
				else
				{
					Utils.OpenMiniGameView(PopupMiniGameWebview.MinigameType.MiniGameLobby, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.MinigameUid, null);
				}
				break;
			default:
				Utils.OpenMiniGameView(PopupMiniGameWebview.MinigameType.MiniGameLobby, uid, null);
				break;
			}
		}
		else
		{
			Utils.OpenMiniGameView(PopupMiniGameWebview.MinigameType.MiniGameLobby, uid, null);
		}
	}

	private void RefreshCarousel()
	{
		// A missing or empty list hides both arrows and the image.
		if (minigames != null && minigames.Count > 0)
		{
			leftButton.SetActive(index > 0);
			rightButton.SetActive(index != minigames.Count - 1);
			MinigameModel minigameModel = minigames[index];
			if (!minigameSprite.IsActive())
			{
				minigameSprite.SetActive(true);
			}
			// Without graphic resources the sprite keeps whatever image it showed for the previous
			// index.
			if (minigameModel.GraphicResources != null)
			{
				minigameSprite.SetSprite(minigames[index].GraphicResources.Path);
			}
		}
		else
		{
			leftButton.SetActive(false);
			rightButton.SetActive(false);
			minigameSprite.SetActive(false);
		}
	}

	/// <summary>
	/// Virtual so subclasses can change how native minigames open. The popup is initialized with
	/// the uid and an empty second argument.
	/// </summary>
	public virtual void OpenPopupMiniGame(string uid)
	{
		OpenPopup(delegate(PopupMiniGame p)
		{
			p.Init(uid, string.Empty);
		});
	}
}
