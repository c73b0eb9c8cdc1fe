/*
 * Shows a friend list as a chain of bar widgets inside a scroll region and tracks at most one
 * selected bar. Init must run before UpdateFriends, which reuses bars by index, creates missing
 * ones below the previous bar and hides extras. Touching a bar selects it, asks the owning friend
 * list to show its menu and rebinds the bar's touch so the next touch unselects; scrolling, hiding
 * or a tab change clear the selection.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using TaldaRio.Model.Friend;
using TaldaRio.Extensions;

namespace TaldaRio.UI.Friends
{
	public class ContentFriendList : TabContent
	{
		[Header("ContentFriendList:")]
		public GameObject PrefabFriendBarWidget = null;

		/// <summary>
		/// Kept across updates and never shrunk; its order matches the list indices.
		/// </summary>
		private List<GameObject> friendBars;
		private GameObject selectedBar;

		private ScrollRegion scrollRegion;

		private WidgetFriendList widgetFriendList;

		public void Init(WidgetFriendList friendList)
		{
			friendBars = new List<GameObject>(5);
			widgetFriendList = friendList;
			scrollRegion = GetChildWidget<ScrollRegion>("ScrollFriends");

			scrollRegion.OnDrag += OnScrolled;
		}

		/// <summary>
		/// Bars are reused by index and only created past the current count; extra bars are kept,
		/// hidden, when the new list is shorter.
		/// </summary>
		public void UpdateFriends(List<FriendExtract> friendList)
		{
			for(int i = 0; i < friendList.Count; i++)
			{
				FriendExtract fe = friendList[i];

				if(i > friendBars.Count - 1)
				{
					// The first bar is placed at the scroll content and each later one at the
					// previous bar's NextPosition child, before InstantiateFriendBar reparents it
					// to the content, keeping its world position.
					Transform transToUse = (i == 0) ? scrollRegion.Content : friendBars.Last().GetComponent<WidgetFriendBar>().GetChildTransform("NextPosition");

					// E.g. index 3 gives "WidgetFriendBar03".
					string friendBarName = string.Format("WidgetFriendBar0{0}", i);
					GameObject friendBar = InstantiateFriendBar(transToUse, fe, friendBarName);
					friendBar.GetComponent<WidgetFriendBar>().OnTouched = BarSelected;
					friendBars.Add(friendBar);
				}
				else
				{
					GameObject friendBar = friendBars[i];
					friendBar.SetActive(true);
					friendBar.GetComponent<WidgetFriendBar>().Init(fe);
				}
			}

			for(int i = friendList.Count; i < friendBars.Count; i++)
			{
				// Hiding the selected bar first clears the selection and closes the menu.
				if(friendBars[i] == selectedBar) BarUnselected();
				friendBars[i].SetActive(false);
			}
		}
			
		private void BarSelected(Button barSelected)
		{
			(selectedBar != null ? selectedBar.GetComponent<WidgetFriendBar>() : null).Map(bar => {
				bar.Unselect();
				bar.OnTouched = BarSelected;
			});

			selectedBar = barSelected.gameObject;

			WidgetFriendBar wfb = selectedBar.GetComponent<WidgetFriendBar>();
			wfb.Select();
			// While selected, a touch on the same bar unselects it instead of selecting it again.
			wfb.OnTouched = _ => {
				BarUnselected();
			};

			widgetFriendList.ShowMenu(selectedBar.transform, wfb.friendInfo);
		}

		public void BarUnselected()
		{
			if(selectedBar == null) return;

			WidgetFriendBar wfb = selectedBar.GetComponent<WidgetFriendBar>();
			wfb.Unselect();
			wfb.OnTouched = BarSelected;

			selectedBar = null;

			widgetFriendList.HideMenu();
		}

		private GameObject InstantiateFriendBar(Transform parent, FriendExtract friend, string barName)
		{
			GameObject friendBar = InstantiateObject(PrefabFriendBarWidget.gameObject, parent, Vector3.zero);

			friendBar.GetComponent<WidgetFriendBar>().Init(friend);

			friendBar.transform.parent = scrollRegion.Content;
			friendBar.transform.localScale = Vector3.one;
			friendBar.name = barName;

			// Creating any bar turns off the no-friends label if it is showing.
			widgetFriendList.NoFriendsLabel.Map(obj => {
				if(widgetFriendList.NoFriendsLabel.IsActive())
				{
					widgetFriendList.SetActiveFriendsLabel(false);
				}
			});

			return friendBar;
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

		public override void OnTabChangedCompleted(bool active)
		{
			base.OnTabChangedCompleted(active);
			BarUnselected();

			if(!active)
			{
				// When the tab goes inactive the list scrolls to the top, then the content's y is
				// scaled by 0.787, e.g. y 200 becomes 157.4.
				scrollRegion.ScrollPositionVertical = 1.0f;

				Vector3 initialPosition = scrollRegion.Content.localPosition;
				float hardcodedUglyValueToScrollToTopAndWorks = initialPosition.y * 0.787f;

				scrollRegion.Content.localPosition = new Vector3(initialPosition.x, hardcodedUglyValueToScrollToTopAndWorks, initialPosition.z);
			}
		}
	}
}
