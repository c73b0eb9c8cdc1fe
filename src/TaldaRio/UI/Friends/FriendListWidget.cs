/*
 * Displays friends through a pooled scroll list: FriendListElementWidget renders one FriendExtract
 * per element, and FriendListWidget feeds it the friend list manager's data and keeps a single
 * selection. Each spawned element gets BarSelected as its callback; selecting swaps that callback
 * so the next touch unselects, and shows the owning friend list's menu for the element's data.
 * Init must run first, as it binds drag and tab events and sets the data. Scrolling, hiding or a
 * tab change clear the selection.
 */
using System.Linq;

using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;

namespace TaldaRio.UI.Friends
{
	[UIWidget("UICoreLib", "Friends", false, false)]
	[UIWidgetPooled(false, false, 10, -1, GameObjectPool.PoolBehaviorType.AutoGrow)]
	public class FriendListElementWidget : ScrollListPooledElement<FriendExtract>
	{
		private Button button;
		/// <summary>
		/// Called with this element on each touch; the list swaps it between selecting and
		/// unselecting.
		/// </summary>
		public System.Action<FriendListElementWidget> OnSelected;

		private tk2dSlicedSprite offlineMask;

		private tk2dTextMesh labelRealName;
		private tk2dTextMesh labelNickname;
		private tk2dTextMesh labelGameName;
		private tk2dSprite spriteFacebook;
		private tk2dSprite spriteFavourite;

		private GameRemoteSprite spriteGame;
		private AvatarRemoteSprite avatar;
		private GridLayout gridPlaying;

		[Header("Friend: Bar state colors")]
		public Color SelectedColor = new Color32(174, 229, 254, 255);
		public Color UnselectedColor = new Color32(235, 235, 235, 255);

		protected override void UpdateElements()
		{
			base.UpdateElements();
			// A friend counts as online when Data has a server; this drives the mask, labels, game
			// sprite and grid.
			bool isOnline = Data.Server != null;

			offlineMask.SetActive(!isOnline);

			var player = Data.Relationship;

			labelRealName.text = player.GetDisplayName();
			labelNickname.text = player.Friend.Nickname;
			// Uses the game type's name when present, otherwise the localized name for the numeric
			// game id.
			labelGameName.text = !string.IsNullOrEmpty(Data.VideoGameType.GameName) ? Locales.LocalizedGameName(Data.VideoGameType.GameName) : Locales.LocalizedGameName((int)Data.VideoGame.Id);

			labelNickname.SetActive(!player.ShouldShowRealName());

			spriteFacebook.SetActive(player.authType == UserFriend.AuthType.Facebook);
			spriteFavourite.SetActive(player.Favourite);

			if(isOnline)
			{
				// Same fallback as the label: the game type's name, else a key built from the game
				// id.
				spriteGame.Load(!string.IsNullOrEmpty(Data.VideoGameType.GameName) ? Data.VideoGameType.GameName : Locales.LocalizedGameNameKey(Data.VideoGame.Id));
				labelNickname.SetActive(true);
				GetChildLabel("LabelOffline").SetActive(false);
			}
			else
			{
				labelNickname.SetActive(false);
				GetChildLabel("LabelOffline").SetActive(true);
			}

			// The grid is activated before LayoutLater is called, then left visible only for
			// online friends.
			gridPlaying.SetActive(true);
			gridPlaying.LayoutLater();
			gridPlaying.SetActive(isOnline);

			avatar.SetAvatarSprite(player.Friend.Id, AvatarRemoteSprite.AvatarType.MediumAvatar);
		}

		protected override void CacheUiElements()
		{
			base.CacheUiElements();
			// The button is added if missing; a touch reaches OnSelected only when a handler is
			// set.
			button = this.GetOrAddComponent<Button>();
			button.ScaleOnTouch = false;
			button.OnTouched = (_) => {
				if(OnSelected != null)
				{
					OnSelected(this);
				}
			};

			labelRealName = GetChildLabel("LabelRealName");
			labelNickname = GetChildLabel("LabelNickname");
			labelGameName = GetChildLabel("LabelGameName");
			offlineMask = GetChildSlicedSprite("OfflineMask");
			spriteFacebook = GetChildSprite("SpriteFacebook");
			spriteFavourite = GetChildSprite("SpriteFavourite");
			spriteGame = GetChildWidget<GameRemoteSprite>("SpriteGame");
			gridPlaying = GetChildTransform("GridPlaying").GetComponent<GridLayout>();
			avatar = GetChildWidget<AvatarRemoteSprite>("Avatar");
		}

		public void Select()
		{
			this.GetComponent<tk2dSlicedSprite>().color = SelectedColor;
			avatar.GetComponent<tk2dSprite>().color = SelectedColor;
			// Selecting hides the offline mask even for offline friends; Unselect shows it again
			// when Data has no server.
			offlineMask.SetActive(false);
		}

		public void Unselect()
		{
			this.GetComponent<tk2dSlicedSprite>().color = UnselectedColor;
			avatar.GetComponent<tk2dSprite>().color = UnselectedColor;
			offlineMask.SetActive(Data.Server == null);
		}
	}

	[RequireComponent(typeof(TabContent))]
	[UIWidget(null, null, false, true)]
	public class FriendListWidget : ScrollListPooled<FriendListProvider, FriendListElementWidget>
	{
		private FriendListElementWidget selectedBar;

		private WidgetFriendList widgetFriendList;

		private TabContent tabContent;

		public void Init(WidgetFriendList friendList)
		{
			widgetFriendList = friendList;
			OnDrag += OnScrolled;
			// The tab change clears the selection and resets the scroll when the tab goes
			// inactive.
			tabContent = this.GetOrAddComponent<TabContent>();
			tabContent.OnTabChanged += OnTabChanged;

			// Populates the list from the manager's friend list at init time.
			SetData(widgetFriendList.FriendListManager.FriendList);
		}

		protected override FriendListElementWidget SpawnNewItem(UITypes.IDataProvider data)
		{
			FriendListElementWidget item = base.SpawnNewItem(data);

			// Every newly spawned element starts wired to BarSelected.
			item.OnSelected = BarSelected;

			return item;
		}

		private void BarSelected(FriendListElementWidget barSelected)
		{
			(selectedBar).Map(bar => {
				bar.Unselect();
				bar.OnSelected = BarSelected;
			});

			selectedBar = barSelected;

			selectedBar.Select();
			// A second touch on the selected bar now unselects it.
			selectedBar.OnSelected = _ => BarUnselected();

			widgetFriendList.ShowMenu(selectedBar.transform, selectedBar.Data);
		}

		public void BarUnselected()
		{
			if(selectedBar == null) return;

			selectedBar.Unselect();
			selectedBar.OnSelected = BarSelected;

			selectedBar = null;

			widgetFriendList.HideMenu();
		}

		private void OnScrolled(ScrollRegion region, Vector2 newPosition)
		{
			if(region)
			{
				BarUnselected();
			}
		}

		public void OnHideWidget()
		{
			BarUnselected();
		}

		private void OnTabChanged(bool active)
		{
			BarUnselected();

			if(!active)
			{
				// On deactivation the list scrolls to the top and the content's y is scaled by
				// 0.787, e.g. 120 becomes 94.44.
				ScrollPositionVertical = 1.0f;

				Vector3 initialPosition = Content.localPosition;
				float hardcodedUglyValueToScrollToTopAndWorks = initialPosition.y * 0.787f;

				Content.localPosition = new Vector3(initialPosition.x, hardcodedUglyValueToScrollToTopAndWorks, initialPosition.z);
			}
		}
	}
}
