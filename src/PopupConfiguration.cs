/*
 * A settings panel that slides in from the right edge of the screen and wires its child buttons to
 * help pages, audio toggles, coin purchase, account linking, logout and an admin menu. It also
 * offers a server selector. Init must run before IntroTween or OutroTween, because it sets
 * foldButton, which both tweens rotate. OnAwake fills the server selector once the option button
 * reports it has awoken. In OnUpdate, a touch that ends left of the fold button's right edge
 * closes the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupConfiguration : Popup
{
	private Button foldButton;

	private OptionButton optionButton;

	public PopupConfiguration()
	{
	}

	public override void IntroTween()
	{
		tk2dCamera tk2dCamera = ScreenUtils.GetGameCamera().GetComponent<tk2dCamera>();
		base.transform.position = new Vector3(tk2dCamera.ScreenExtents.width / 2f + base.GetComponent<Renderer>().bounds.size.x / 2f, 0f, base.GetComponent<Renderer>().bounds.size.z);
		this.RunAction(NodeActionMoveTo.Create(0.33f, new Vector3(tk2dCamera.ScreenExtents.width / 2f - base.GetComponent<Renderer>().bounds.size.x / 2f, 0f), false, null));
		// InitButtons sets the fold button to 90 degrees, so it turns to -90 while the panel
		// slides in; OutroTween turns it back.
		this.foldButton.RunAction(NodeActionRotateTo.Create(0.33f, -90f, false, null));
	}

	public override void OutroTween()
	{
		GameObject gameCamera = ScreenUtils.GetGameCamera();
		NodeActionSequence nodeActionSequence = null;
		// Unity object truthiness is false when the camera is missing or destroyed, which leaves
		// the sequence null.
		if (gameCamera)
		{
			tk2dCamera tk2dCam = gameCamera.GetComponent<tk2dCamera>();
			NodeActionMoveTo nodeActionMoveTo = NodeActionMoveTo.Create(0.33f, new Vector3(tk2dCam.ScreenExtents.width / 2f + base.GetComponent<Renderer>().bounds.size.x / 2f, 0f), false, null);
			NodeActionInvoke nodeActionInvoke = NodeActionInvoke.Create(delegate()
			{
				if (this.OnPreDestroy != null)
				{
					this.OnPreDestroy(this);
				}
			});
			NodeActionInvoke nodeActionInvoke2 = NodeActionInvoke.Create(delegate()
			{
				UnityEngine.Object.Destroy(base.gameObject);
			});
			// The order is slide off-screen, then raise OnPreDestroy, then destroy, so listeners
			// are told while the object still exists.
			nodeActionSequence = NodeActionSequence.Create(new NodeAction[]
			{
				nodeActionMoveTo,
				nodeActionInvoke,
				nodeActionInvoke2
			});
		}
		// If the tween could not be built or started, the callback and the destroy happen at once
		// and the fold rotation is skipped.
		if (nodeActionSequence == null || !this.RunAction(nodeActionSequence))
		{
			Debug.LogWarning(string.Format("Popup {0} failed to play outro so we will just destroy it.", base.name));
			if (this.OnPreDestroy != null)
			{
				this.OnPreDestroy(this);
			}
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		this.foldButton.RunAction(NodeActionRotateTo.Create(0.33f, 90f, false, null));
	}

	public void Init()
	{
		this.InitButtons();
	}

	private void InitButtons()
	{
		this.GetChildButton("ButtonHelp").OnTouched = delegate(Button x)
		{
			Utils.OpenInWebView(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("game.url_help", new object[0]), false, true, true);
		};
		this.GetChildButton("ButtonHowToPlay").OnTouched = delegate(Button x)
		{
			Utils.OpenInWebView(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("game.url_howto", new object[0]), false, true, true);
		};
		this.GetChildButton("ButtonMoreCoins").OnTouched = delegate(Button x)
		{
			// The popup closes first and the coin-pack request follows.
			this.Close();
			this.gameClient.RequestCurrencyPacks(CurrencyType.Coins, null, null, null);
		};
		CheckBox buttonMusic = this.GetChildWidget<CheckBox>("ButtonMusic");
		// The checkbox is set from the current AudioManager state, and the handler writes the
		// checkbox state back after each touch.
		buttonMusic.SetChecked(AudioManager.GetInstance().IsMusicEnabled(), true);
		buttonMusic.OnTouched = delegate(Button x)
		{
			AudioManager.GetInstance().SetMusicEnabled(buttonMusic.IsChecked());
		};
		CheckBox buttonSound = this.GetChildWidget<CheckBox>("ButtonSound");
		buttonSound.SetChecked(AudioManager.GetInstance().IsSfxEnabled(), true);
		buttonSound.OnTouched = delegate(Button x)
		{
			AudioManager.GetInstance().SetSfxEnabled(buttonSound.IsChecked());
		};
		// The admin button may be absent. When present, it is hidden unless AdminMenu allows it,
		// and it only gets a handler when shown.
		Button childButton = this.GetChildButton("ButtonAdminMenu");
		if (childButton != null)
		{
			bool showAdminMenu = AdminMenu.CanShowMenuButton();
			childButton.SetActive(showAdminMenu);
			if (showAdminMenu)
			{
				childButton.OnTouched = delegate(Button x)
				{
					AdminMenu.Open();
				};
			}
		}
		ClassExt.NullChain<tk2dTextMesh, tk2dTextMesh>(this.GetChildLabel("LabelVersion"), delegate(tk2dTextMesh l)
		{
			l.text = ProjectSettings.GetGameVersionLabel();
			return l;
		});
		this.GetChildButton("ButtonLogout").OnTouched = delegate(Button x)
		{
			// Logout clears lastCampaignShowSeconds. Inside a GameScene it exits the game;
			// elsewhere it plays a black transition, then forces a disconnect that goes to login
			// and clears the token.
			this.gameClient.lastCampaignShowSeconds = 0L;
			GameScene gameScene = GameController.GetCurrentScene() as GameScene;
			if (gameScene != null)
			{
				gameScene.ExitGame(true);
			}
			else
			{
				Traveler.Instance.PerformIntro(new Traveler.TravelStyle(1, Color.black, true, null), delegate
				{
					GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin | DisconnectionFlag.ClearToken, null);
				});
			}
		};
		this.foldButton = this.GetChildButton("ButtonFold");
		// Keeps the x and y angles and sets z to 90, the closed pose that IntroTween rotates from.
		this.foldButton.transform.localRotation = Quaternion.Euler(this.foldButton.transform.localRotation.eulerAngles.x, this.foldButton.transform.localRotation.eulerAngles.y, 90f);
		// The change-name button and the notifications checkbox are always hidden; only the
		// checkbox is null-checked.
		Button childButton2 = this.GetChildButton("ButtonChangeName");
		childButton2.gameObject.SetActive(false);
		CheckBox checkBox = this.GetChildWidget<CheckBox>("ButtonNotifications");
		if (checkBox != null)
		{
			checkBox.SetActive(false);
		}
		Button button = this.GetChildButton("ButtonFbMatch");
		// Each account-link button closes the popup after starting the link, and it is hidden when
		// the player is already logged in with that provider.
		button.OnTouched += delegate(Button _)
		{
			GameController.Instance.Connection.MatchFacebookAccount(null);
			this.Close();
		};
		if (GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
		{
			button.SetActive(false);
		}
		Button button3 = this.GetChildButton("ButtonGPlusMatch");
		button3.OnTouched += delegate(Button _)
		{
			GameController.Instance.Connection.MatchGPlusAccount();
			this.Close();
		};
		if (GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.GooglePlus)
		{
			button3.SetActive(false);
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		this.optionButton = this.GetChildWidget<OptionButton>("OptionButtonChangeRoom");
		// The selector is hidden when there is no game client or fewer than two hosts. Picking the
		// current host shows a neutral message with its name; any other host starts a migration
		// and closes the popup whatever the result.
		this.optionButton.OnPostAwake += delegate(Node n)
		{
			if (this.gameClient != null)
			{
				List<HostItem> availableHosts = this.gameClient.GetAvailableHosts(-1);
				if (availableHosts != null && availableHosts.Count > 1)
				{
					this.optionButton.OnSubmit += delegate(int index, OptionButton.IOptionItem item)
					{
						PopupConfiguration.RoomOptionItem roomOptionItem = item as PopupConfiguration.RoomOptionItem;
						if (roomOptionItem != null)
						{
							HostItem hostItem = roomOptionItem.GetValue() as HostItem;
							if (hostItem != null)
							{
								if (hostItem.IsCurrentHost())
								{
									base.ShowErrorMessage(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupConfiguration.MigrateSameServer", new object[]
									{
										hostItem.Name
									}), PopupError.FeedbackType.Neutral, false, null);
								}
								else
								{
									GameController.Instance.Connection.MigrateHost(hostItem, delegate(bool ok)
									{
										this.Close();
									});
								}
							}
						}
					};
					// Each host becomes an option, and the flag passed to Add tells whether it is
					// the current host.
					for (int i = 0; i < availableHosts.Count; i++)
					{
						OptionButton optionButton3 = this.optionButton;
						PopupConfiguration.RoomOptionItem roomOptionItem = new PopupConfiguration.RoomOptionItem();
						roomOptionItem.Label = availableHosts[i].Name;
						roomOptionItem.Value = availableHosts[i];
						optionButton3.Add(roomOptionItem, availableHosts[i].IsCurrentHost());
					}
				}
				else
				{
					this.optionButton.SetActive(false);
				}
			}
			else
			{
				this.optionButton.SetActive(false);
			}
		};
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// No touch handling happens while CheckInputs returns false.
		if (!this.CheckInputs())
		{
			return;
		}
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			// Only the first touch counts, and only when it ends; its screen position is mapped
			// through Camera.main.
			if (touch.phase == TouchPhase.Ended)
			{
				Vector3 worldPoint = Camera.main.ScreenToWorldPoint(touch.position);
				this.ConditionalClose(new Vector2(worldPoint.x, worldPoint.y));

			}
		}
	}

	private void ConditionalClose(Vector2 point)
	{
		if (this.foldButton != null)
		{
			Bounds bounds = this.foldButton.GetBounds();
			// If the fold button's bounds end at x 400, a touch at 350 closes the popup and a
			// touch at 450 does nothing.
			if (point.x < bounds.max.x)
			{
				this.CheckInputs();
				this.Close();
			}
		}
	}

	public override void Close()
	{
		base.Close();
	}

	/// <summary>
	/// Returns true if this popup's own Collider2D is among up to four colliders found at the
	/// point.
	/// </summary>
	protected bool ContainsPoint(Vector2 pos)
	{
		Collider2D[] results = new Collider2D[4];
		Physics2D.OverlapPointNonAlloc(pos, results);
		return results.Any((Collider2D d) => base.GetComponent<Collider2D>() == d);
	}

	/// <summary>
	/// Closes the popup, then shows an error only when the migration failed.
	/// </summary>
	private void OnMigrationFinished(bool success)
	{
		this.Close();
		if (!success)
		{
			base.ShowErrorMessage("PopupConfiguration.RoomNotAvailable", PopupError.FeedbackType.Error, true, null);
		}
	}

	/// <summary>
	/// Holds a server's display name and its HostItem; the submit handler casts GetValue back to
	/// HostItem.
	/// </summary>
	private class RoomOptionItem : OptionButton.IOptionItem
	{
		public string Label;

		public HostItem Value;

		public string GetLabel()
		{
			return this.Label;
		}

		public object GetValue()
		{
			return this.Value;
		}
	}
}
