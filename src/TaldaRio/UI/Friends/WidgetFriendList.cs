/*
 * Runs a side panel of friends, match log and notifications that slides in from the left over a
 * screen-wide dim, plus one shared popup menu that slides out beside a tapped row. Init must run
 * once before any show or hide: it creates the menu and the dim as siblings of the panel,
 * initialises the three content widgets and then force-hides everything. ShowWidget and HideWidget
 * tween the panel and fade the dim in parallel, keeping isActing true so that child input is
 * blocked until the tween ends. Late update compares the camera extents with the stored size and
 * redoes the layout when they change. A tap that both begins and ends outside the panel and the
 * menu either forwards a hide to the two lists while the menu is up, or hides the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using TaldaRio.Model.Match;

namespace TaldaRio.UI.Friends
{
	public class WidgetFriendList : WidgetContainer
	{
		[Header("WidgetFriendList: Instantiable widgets")]
		public GameObject PrefabMenuWidget;

		/// <summary>
		/// True while a show or hide tween runs; GetInputWidgetList returns null then, so no child
		/// gets input until the tween's finish callback clears it.
		/// </summary>
		bool isActing;

		public bool IsMenuActive
		{
			get;
			private set;
		}

		/// <summary>
		/// Whether the current touch began outside both the panel and the menu; OnTouchEnded acts
		/// only when the touch both began and ended outside.
		/// </summary>
		bool isOutside;

		/// <summary>
		/// Created by AddDim, resized by OnScreenSizeChanged and faded by the show and hide paths;
		/// null until Init runs.
		/// </summary>
		GameObject dim;

		WidgetFriendMenu menuWidget;

		public FriendListManager FriendListManager;

		[HideInInspector]
		public FriendListWidget ContentFriendList;

		public MatchListWidget ContentMatchLog;

		public FriendsNotificationPanel ContentNotifications;

		tk2dSprite backgroundSprite;

		tk2dSprite tabButtonBackgroundSprite;

		SimpleBounds scrollView;

		/// <summary>
		/// When set, the next completed menu hide clears it and calls NotifyChanged on the friend
		/// list exactly once.
		/// </summary>
		public bool FriendListDirty;

		public tk2dCamera Cam
		{
			get
			{
				// The first access also runs OnScreenSizeChanged, so the layout matches the camera
				// before the late-update comparison starts.
				if (cam == null)
				{
					cam = ScreenUtils.GetGameCamera().GetComponent<tk2dCamera>();
					OnScreenSizeChanged(new Vector2(cam.ScreenExtents.width, cam.ScreenExtents.height));
				}

				return cam;
			}
		}

		public GameObject NoFriendsLabel;
		protected tk2dCamera cam;
		protected Vector2 ScreenSize;
		
		/// <summary>
		/// Order matters: the menu must exist before the children are initialised, and the dim must
		/// exist before the forced hide sets its opacity and deactivates it. Both are placed under the
		/// panel's persistent parent before the panel leaves it, so they outlive a scene change too.
		/// </summary>
		public void Init(FriendListManager friendListManager)
		{
			FriendListManager = friendListManager;

			menuWidget = InstantiateMenu().GetComponent<WidgetFriendMenu>();

			menuWidget.Init(this);

			ContentFriendList = GetChildWidget<FriendListWidget>("ContentFriends");

			ContentFriendList.InitializeElementTemplate();

			ContentFriendList.Init(this);

			ContentMatchLog = GetChildWidget<MatchListWidget>("ContentMatchLog");

			ContentMatchLog.InitializeElementTemplate();

			ContentMatchLog.Init(this);

			ContentNotifications = GetChildWidget<FriendsNotificationPanel>("ContentNotifications");

			ContentNotifications.Init(this);

			AddDim();

            gameObject.MakePersistent();

			HideMenu(true);
			HideWidget(true);
		}

		protected override void OnAwake()
		{
			base.OnAwake();

			GameController.RegisterUpdateCallback(this, true, false);

			// The label starts hidden; SetActiveFriendsLabel turns it on or off later.
			NoFriendsLabel.Map((GameObject obj) =>
			{
				obj.SetActive(false);
			});

			backgroundSprite = GetComponent<tk2dSprite>();

			tabButtonBackgroundSprite = GetChildSprite("TabButtons");

			scrollView = GetChildWidget<SimpleBounds>("ScrollView");

			AlwaysOnTop = true;
		}

		public override int GetContainerSortingOrder()
		{
			// The menu's container returns 2, one above this value.
			return 1;
		}

		protected virtual void OnScreenSizeChanged(Vector2 newScreenSize)
		{
			if (dim != null)
			{
				// The 16-unit pad over-covers the screen edges. The dim sprite is one texture
				// pixel at one pixel per unit, so its scale is its size: extents of 1024x768 give
				// a 1040x784 dim.
				dim.transform.position = new Vector3(0, 0, -1);

				dim.transform.localScale = new Vector3(newScreenSize.x + 16, newScreenSize.y + 16, 1);
			}

			// These come from OnAwake, and resizing waits until all three exist. With a height of
			// 768 the background y-scale becomes 192; with a tab y-scale of 20 the tabs sit at
			// (192-20)*2 = 344 and the scroll area's y extent becomes 768-80-8 = 680.
			if (backgroundSprite && tabButtonBackgroundSprite && scrollView)
			{
				backgroundSprite.scale = new Vector3(backgroundSprite.scale.x, newScreenSize.y / 4f, backgroundSprite.scale.z);
				tabButtonBackgroundSprite.transform.localPosition = new Vector3(tabButtonBackgroundSprite.transform.localPosition.x, (backgroundSprite.scale.y - tabButtonBackgroundSprite.scale.y) * 2f, tabButtonBackgroundSprite.transform.localPosition.z);
				scrollView.Extense.y = newScreenSize.y - ((tabButtonBackgroundSprite.scale.y) * 4f) - 8;
			}

			ScreenSize = newScreenSize;
		}

		protected override void OnLateUpdate()
		{
			base.OnLateUpdate();
			// The 0.001 tolerance keeps float noise in the camera extents from rerunning the
			// layout every frame.
			if (Cam != null && !(Cam.ScreenExtents.width.NearEqual(ScreenSize.x, 0.001f) && Cam.ScreenExtents.height.NearEqual(ScreenSize.y, 0.001f)))
			{
				OnScreenSizeChanged(new Vector2(cam.ScreenExtents.width, cam.ScreenExtents.height));
			}
		}


		protected override void OnTouchBegan(UITypes.InputData input)
		{
			base.OnTouchBegan(input);

			isOutside = CheckOutside(input.TouchPos);
		}

		protected override void OnTouchEnded(UITypes.InputData input)
		{
			base.OnTouchEnded(input);

			if (CheckOutside(input.TouchPos))
			{
				if (isOutside)
				{
					if (IsMenuActive)
					{
						ContentFriendList.OnHideWidget();
						ContentMatchLog.OnHideWidget();
					}
					else
					{
						HideWidget();
					}
				}
			}
			else
			{
				// A touch that ends inside clears the flag, so a drag that starts outside and ends
				// inside does nothing.
				isOutside = false;
			}
		}

		bool CheckOutside(Vector2 pos)
		{
			// A point counts as outside only when neither the panel's nor the menu's max bounds
			// contain it, so taps on the menu never close the panel.
			return
				(!this.GetMaxBounds(new[] { "DimFade" }).Contains2D(pos)) &&
				(!menuWidget.GetMaxBounds(new[] { "DimFade" }).Contains2D(pos));
		}

		protected override List<UITypes.IInputHandler> GetInputWidgetList()
		{
			if (isActing)
			{
				return null;
			}

			return base.GetInputWidgetList();
		}

		void AddDim()
		{
			// Dark grey at 153/255 alpha, roughly 60% opacity.
			Color32 color = new Color(0x0A / 255f, 0x0A / 255f, 0x0A / 255f, 153f / 255f);

			var texture = new Texture2D(1, 1);
			texture.SetPixel(0, 0, color);
			texture.Apply();

			dim = new GameObject("DimFade");
			// Parented to the panel's parent rather than the panel, so sliding the panel offscreen
			// leaves the dim in place.
			dim.transform.parent = transform.parent;

			var spriteRenderer = dim.AddComponent<SpriteRenderer>();

			var sourceRect = new Rect(0, 0, texture.width, texture.height);

			Sprite sprite = Sprite.Create(texture, sourceRect, new Vector2(0.5f, 0.5f), 1f);

			spriteRenderer.sortingLayerName = gameObject.GetComponent<Renderer>().sortingLayerName;
			// Eleven orders below the panel's sorting order, so the dim draws behind the panel.
			spriteRenderer.sortingOrder = this.GetSortingOrder() - 11;

			spriteRenderer.material.mainTexture = texture;
			spriteRenderer.sprite = sprite;

			Color spriteColor = spriteRenderer.color;
			// Starts fully transparent; ShowWidget fades it in.
			spriteColor.a = 0f;
			spriteRenderer.color = spriteColor;

			tk2dCamera cam = ScreenUtils.GetGameCamera().GetComponent<tk2dCamera>();
			dim.transform.position = new Vector3(0, 0, -1);
			dim.transform.localScale = new Vector3(cam.ScreenExtents.width, cam.ScreenExtents.height, 1);
		}

		public void ShowWidget()
		{
			// The mini game is hidden only when the panel was inactive, so a repeated show skips
			// that step.
			if (!IsActive)
			{
				Scene.HideMiniGame();
			}

			this.SetActive(true);
			StopAllActions();
			isActing = true;

			Rect screenRect = ScreenUtils.GetScreenRect();
			float width = screenRect.width;
			float startX;
			// The start is one screen width plus the panel width left of centre. The target puts
			// the panel's left edge on the screen's left edge when its pivot is centred: a 1024
			// screen and a 400 panel give a start of -1424 and a target of -312.
			startX = -(width + GetComponent<Renderer>().bounds.size.x);

			float targetX = -(screenRect.width / 2f - GetComponent<Renderer>().bounds.size.x / 2f);

			float z = transform.position.z;
			transform.position = new Vector3(startX, 0f, z);

			var moveTo = NodeActionMoveTo.Create(0.314f, new Vector3(targetX, 0f, z), false, Interpolator.FadeInst);

			// The dim fade starts alongside the move, both lasting 0.314 s; input is enabled only
			// after both have finished.
			var open = NodeActionInvoke.Create(delegate
			{
				Node dimNode = dim.GetOrAddComponent<Node>();
				dimNode.gameObject.SetActive(true);
				NodeActionFadeIn action = NodeActionFadeIn.Create(0.314f);

				dimNode.RunAction(action);
			});

			var parallel = NodeActionParallel.Create(new NodeAction[]
			{
			moveTo,
			open
			});

			parallel.OnFinish(delegate (NodeAction _)
				{
					EnableInput(true);
					isActing = false;
				});

			RunAction(parallel);
		}

		public void HideWidget(bool force = false)
		{
			// The mini game is shown again only if the panel was active.
			if (IsActive)
			{
				Scene.ShowMiniGame();
			}

			// Stopping running actions first lets a hide cut short a show that is still in
			// progress.
			StopAllActions();

			ContentFriendList.OnHideWidget();

			HideMenu(force);
            
			isActing = true;

			Vector3 offscreenPosition = GetOffscreenPosition(this);

			if (!force)
			{
				NodeActionMoveTo moveTo = NodeActionMoveTo.Create(0.314f, new Vector3(offscreenPosition.x, 0f), false, Interpolator.FadeInst);

				NodeActionInvoke invoke = NodeActionInvoke.Create(delegate
				{
					Node dimNode = dim.GetOrAddComponent<Node>();
					// The dim is deactivated only after its fade-out ends; the panel itself is
					// deactivated when the whole parallel action finishes.
					NodeAction nodeAction = NodeActionFadeOut.Create(0.314f).OnFinish(delegate (NodeAction _)
						{
							dimNode.gameObject.SetActive(false);
						});

					dimNode.RunAction(nodeAction);
				});

				NodeActionParallel parallel = NodeActionParallel.Create(new NodeAction[]
				{
				moveTo,
				invoke
				});

				parallel.OnFinish(delegate (NodeAction _)
					{
						EnableInput(false);
						isActing = false;
						this.SetActive(false);
					});

				RunAction(parallel);
			}
			else
			{
				// The forced path reaches the same end state at once: panel offscreen, dim
				// transparent and inactive, input off, panel inactive.
				Node dimNode = dim.GetOrAddComponent<Node>();
				transform.position = new Vector3(offscreenPosition.x, 0, offscreenPosition.y);

				dimNode.SetOpacity(0);
				dim.gameObject.SetActive(false);

				EnableInput(false);
				isActing = false;
				this.SetActive(false);
			}
		}

		public void HideMenu(bool force = false)
		{
			menuWidget.StopAllActions();
			menuWidget.EnableInput(false);

			if (force)
			{
				// Both branches end with IsMenuActive false and a single NotifyChanged if the list
				// was marked dirty; this branch applies that at once, the other after the 0.125 s
				// slide.
				menuWidget.transform.position = GetOffscreenPosition(menuWidget);
				IsMenuActive = false;

				if (FriendListDirty)
				{
					FriendListDirty = false;
					FriendListManager.Instance.FriendList.NotifyChanged();
				}
			}
			else
			{
				var hideMenu = BuildHideMenuAction();

				hideMenu.OnFinish(delegate (NodeAction _)
				{
					IsMenuActive = false;

					if (FriendListDirty)
					{
						FriendListDirty = false;
						FriendListManager.Instance.FriendList.NotifyChanged();
					}
				});

				menuWidget.RunAction(hideMenu);
			}
		}

		NodeActionMoveTo BuildHideMenuAction()
		{
			var offscreen = GetOffscreenPosition(menuWidget);

			// ShowMenu also runs this first, so a menu that is already open slides out before it
			// reopens at the new row.
			var action = NodeActionMoveTo.Create(0.125f, offscreen, true, Interpolator.FadeInst);

			return action;
		}

		public void ShowMenu(Transform requestingWidget, FriendExtract friend)
		{
			// The layout is filled before the slide, so the menu arrives showing the tapped row's
			// content.
			menuWidget.ActiveFriendMenu(friend);
			ShowMenu(requestingWidget);
		}
		public void ShowMenu(Transform requestingWidget, Game game)
		{
			menuWidget.ActiveMatchMenu(game);
			ShowMenu(requestingWidget);
		}

		void ShowMenu(Component requestingWidget)
		{
			menuWidget.StopAllActions();
			menuWidget.EnableInput(false);

			var currentScene = GameController.GetCurrentScene();
			// A 4:3 scene uses a different anchor child and shrinks the menu to 0.83 scale.
			var is4X3Scene = currentScene != null && currentScene.AspectRatio == ScreenAspectRatio.Ratio4X3;

			String position = is4X3Scene ? "MenuPosition4x3" : "MenuPosition";
			float x = GetChildTransform(position).position.x;
			float y = requestingWidget.transform.position.y;

			Vector2 tweenPosition = new Vector2(x, y);
			// The x is read now, before the hide runs, so the jump returns the menu to the x it
			// had when ShowMenu was called, at the row's y.
			Vector2 startPosition = new Vector2(menuWidget.transform.position.x, y);

			menuWidget.transform.localScale = is4X3Scene ? new Vector2(0.83f, 0.83f) : Vector2.one;

			var hideMenu = BuildHideMenuAction();

			var jumpTo = NodeActionMoveTo.Create(0.001f, startPosition, false, null);
			var openMenuAction = NodeActionMoveTo.Create(0.314f, tweenPosition, true, Interpolator.FadeInst);

			openMenuAction.OnFinish(delegate (NodeAction _)
			{
				menuWidget.EnableInput(true);
				// Menu input and IsMenuActive come back only after the opening slide ends.
				IsMenuActive = true;
			});

			var myAction = NodeActionSequence.Create(new NodeAction[]
			{
				hideMenu,
				jumpTo,
				openMenuAction
			});

			menuWidget.RunAction(myAction);
		}

		GameObject InstantiateMenu()
		{
			GameObject gameObject = InstantiateObject(PrefabMenuWidget, transform, Vector3.zero);

			// Moved to the panel's parent so that tweening the panel does not carry the menu
			// along.
			gameObject.transform.parent = transform.parent;
			gameObject.transform.localScale = Vector3.one;
			gameObject.name = "WidgetFrienMenu";

			return gameObject;
		}

		static Vector3 GetOffscreenPosition(Component container)
		{
			Rect screenRect = ScreenUtils.GetScreenRect();
			float halfScreenWidth = screenRect.width / 2f;
			// Half the screen width plus the object's full width left of centre: a 1024 screen and
			// an object 300 wide give x = -812. The y and z stay as they are.
			float x = -(halfScreenWidth + container.GetMaxBounds().size.x);

			return new Vector3(x, container.transform.position.y, container.transform.position.z);
		}

		public void SetActiveFriendsLabel(bool active)
		{
			NoFriendsLabel.Map((GameObject obj) =>
			{
				obj.SetActive(active);
			});
		}
	}
}
