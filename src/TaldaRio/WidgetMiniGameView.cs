/*
 * Shows and hides a minigame webview popup tied to this widget's position. Campaign start and
 * finish events hide and show the scene's minigame, and the static minigame mutex's open and close
 * events, plus every update, re-run the visibility check. Once a popup is recorded by
 * OnMiniGameOpen, updates move its webview margins with the widget and apply URLs typed on the
 * admin keyboard. Listeners added in OnStart are removed in OnDie.
 */
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Jobs;
using TaldaRio.Scripts.Popups;
using UnityEngine;

namespace TaldaRio
{
	public class WidgetMiniGameView : Node
	{
		public bool FollowWidget;

		public PopupMiniGameWebview.MinigameType Type = PopupMiniGameWebview.MinigameType.MiniGameLobby;

		public bool ShowingOnLobbyScene = true;

		private tk2dSprite sprite;

		private TouchScreenKeyboard kb;

		private bool debugToggled;

		private Vector3 oldLocation;

		public PopupMiniGameWebview minigamePopup
		{
			get;
			private set;
		}

		protected override void OnStart()
		{
			base.OnStart();
			sprite = GetComponent<tk2dSprite>();
			PersistentEventManager<GlobalEventManager>.AddListener<CampaignManager.CampaignStarted>(OnCampaignStarted);
			PersistentEventManager<GlobalEventManager>.AddListener<CampaignManager.CampaignFinished>(OnCampaignFinished);
			SimpleMutex miniGameMutexStatic = SceneMutexes.MiniGameMutexStatic;
			if (miniGameMutexStatic != null)
			{
				miniGameMutexStatic.OnOpen += OnOpenMutex;
				miniGameMutexStatic.OnClose += OnCloseMutex;
			}
			// oldLocation is seeded only when the lobby minigame is allowed, the player isn't a
			// new player shown the welcome popup, and the screen platform isn't "1x". Otherwise it
			// stays Vector3.zero, so the first update with FollowWidget set sees a changed
			// position unless the widget sits at the origin.
			bool newPlayerWithWelcome = gameClient.FeaturesWelcomePopup() && gameClient.IsNewPlayer;
			bool onOneXPlatform = ScreenUtils.CurrentScreenTk2dPlatform() == "1x";
			if (!ShowingOnLobbyScene || Settings.DefaultGameServerSettings.Options.ShowLobbyMinigame)
			{
				if (!(newPlayerWithWelcome || onOneXPlatform))
				{
					oldLocation = base.transform.position;
				}
			}
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			if (minigamePopup != null)
			{
				// kb is non-null only between an edit-URL tap and the keyboard being confirmed or
				// cancelled.
				if (kb != null)
				{
					if (kb.done)
					{
						// Confirming the keyboard sets the URL. Both confirming and cancelling
						// drop only the keyboard; the popup stays tracked while it is shown.
						minigamePopup.CurrentUrl = kb.text;
						kb = null;
					}
					else if (kb.wasCanceled)
					{
						kb = null;
					}
				}
				// Margins are recomputed only when the widget has actually moved. Fullscreen
				// webviews are skipped because their layout doesn't depend on this transform.
				if (FollowWidget && oldLocation != base.transform.position)
				{
					oldLocation = base.transform.position;
					if (!minigamePopup.widgetWebview.IsFullscreen)
					{
						minigamePopup.widgetWebview.UpdateMargins(minigamePopup.widgetWebview.IsFullscreen, base.transform);
					}
				}
			}
			UpdateMiniGameVisibility();
		}

		private void OnMiniGameOpen(Popup p)
		{
			minigamePopup = (p as PopupMiniGameWebview);
			// Admin status is read once per open, so the two debug buttons are shown only to
			// admins and wired only for them.
			bool isAdmin = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsPlayerAdmin();
			Button editUrlButton = GetChildButton("ButtonEditUrl");
			Button toggleColorButton = GetChildButton("ButtonToggleColor");
			editUrlButton.Map(delegate(Button b)
			{
				b.SetActive(isAdmin);
			});
			toggleColorButton.Map(delegate(Button b)
			{
				b.SetActive(isAdmin);
			});
			if (isAdmin)
			{
				GameController.RegisterUpdateCallback(this);
				editUrlButton.Map(delegate(Button b)
				{
					b.OnBeginTouch += delegate
					{
						// The keyboard starts prefilled with the popup's current URL. OnUpdate
						// later copies its text back into CurrentUrl when it is done.
						kb = TouchScreenKeyboard.Open(minigamePopup.CurrentUrl);
						kb.text = minigamePopup.CurrentUrl;
					};
				});
				toggleColorButton.Map(delegate(Button b)
				{
					b.OnBeginTouch += delegate
					{
						debugToggled = !debugToggled;
						// Toggling on tints the sprite a half-transparent olive (0.4, 0.4, 0,
						// alpha 0.5). Toggling off sets Color.clear, making it fully transparent.
						Color color = (!debugToggled) ? Color.clear : new Color(0.4f, 0.4f, 0f, 0.5f);
						GetComponent<tk2dBaseSprite>().color = color;
					};
				});
			}
		}

		protected override void OnDie()
		{
			// Unsubscribes from the same mutex and event manager used in OnStart, before
			// base.OnDie, so neither keeps calling this node after it is gone.
			SimpleMutex miniGameMutexStatic = SceneMutexes.MiniGameMutexStatic;
			if (miniGameMutexStatic != null)
			{
				miniGameMutexStatic.OnOpen -= OnOpenMutex;
				miniGameMutexStatic.OnClose -= OnCloseMutex;
			}
			PersistentEventManager<GlobalEventManager>.RemoveListener<CampaignManager.CampaignStarted>(OnCampaignStarted);
			PersistentEventManager<GlobalEventManager>.RemoveListener<CampaignManager.CampaignFinished>(OnCampaignFinished);
			base.OnDie();
		}

		private void OnCampaignStarted(CampaignManager.CampaignStarted e)
		{
			Scene.HideMiniGame();
		}

		private void OnCampaignFinished(CampaignManager.CampaignFinished e)
		{
			Scene.ShowMiniGame();
		}

		private void OnOpenMutex()
		{
			UpdateMiniGameVisibility();
		}

		private void OnCloseMutex()
		{
			UpdateMiniGameVisibility();
		}

		private void UpdateMiniGameVisibility()
		{
			if (minigamePopup != null)
			{
				minigamePopup.UpdateVisibility();
			}
			SimpleMutex miniGameMutexStatic = SceneMutexes.MiniGameMutexStatic;
			// The Unity bool check on sprite skips destroyed components. Alpha is 1 only when
			// WebViewVerbose logging is enabled and the mutex is open; in every other case it is
			// 0.
			if (miniGameMutexStatic != null && sprite)
			{
				sprite.color = Utils.ColorWithAlpha(sprite.color, (!PSLog.IsEnabled(CommonLogCategories.WebViewVerbose) || !miniGameMutexStatic.IsOpen) ? 0 : 1);
			}
		}
	}
}
