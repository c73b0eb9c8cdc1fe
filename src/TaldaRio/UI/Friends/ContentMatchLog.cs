/*
 * Shows a match history as a chain of bar widgets in a scroll region, rebuilt from scratch by each
 * UpdateMatches call after Init. Touching a bar selects it and rebinds its touch so the next touch
 * unselects it; unselecting also asks the owning friend list to hide its menu, though selecting
 * shows none. Scrolling, hiding the widget or a tab change clear the selection.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using TaldaRio.Model.Match;
using TaldaRio.Extensions;

namespace TaldaRio.UI.Friends
{
	public class ContentMatchLog : TabContent
	{
		[Header("ContentMatchLog:")]
		public GameObject PrefabMatchLogBarWidget = null;

		private List<GameObject> matchBars;
		private GameObject selectedBar;

		private ScrollRegion scrollRegion;

		private WidgetFriendList widgetFriendList;

		public void Init(WidgetFriendList friendList)
		{
			matchBars = new List<GameObject>(5);
			widgetFriendList = friendList;
			scrollRegion = GetChildWidget<ScrollRegion>("ScrollMatchLog");

			scrollRegion.OnDrag += OnScrolled;
		}

		/// <summary>
		/// Every call replaces the bars already held with new ones.
		/// </summary>
		public void UpdateMatches(List<Game> gameList)
		{
			// Old bars are destroyed and the selection dropped, so no removed bar stays selected.
			foreach(GameObject bar in matchBars) UnityEngine.Object.Destroy(bar);
			matchBars.Clear();
			selectedBar = null;
			for(int i = 0; i < gameList.Count; i++)
			{
				Game game = gameList[i];
					
				// Each bar after the first is placed at the previous bar's NextPosition child,
				// then reparented to the content keeping that world position.
				Transform transToUse = (i == 0) ? scrollRegion.Content : matchBars.Last().GetComponent<WidgetMatchLogBar>().GetChildTransform("NextPosition");

				string matchBarName = string.Format("WidgetMatchLogBar0{0}", i);
				GameObject matchBar = InstantiateMatchBar(transToUse, game, matchBarName);
				matchBar.GetComponent<WidgetMatchLogBar>().OnTouched = BarSelected;
				matchBars.Add(matchBar);
			}
		}

		private void BarSelected(Button barSelected)
		{
			(selectedBar.IsNull() ? null : selectedBar.GetComponent<WidgetMatchLogBar>()).Map(bar => {
				bar.Unselect();
				bar.OnTouched = BarSelected;
			});

			selectedBar = barSelected.gameObject;

			WidgetMatchLogBar wmlb = selectedBar.GetComponent<WidgetMatchLogBar>();
			wmlb.Select();

			// A second touch on the selected bar unselects it.
			wmlb.OnTouched = _ => {
				BarUnselected();
			};
		}

		private void BarUnselected()
		{
			if(selectedBar == null) return;

			WidgetMatchLogBar wmlb = selectedBar.GetComponent<WidgetMatchLogBar>();
			wmlb.Unselect();
			wmlb.OnTouched = BarSelected;

			selectedBar = null;

			widgetFriendList.HideMenu();
		}

		private GameObject InstantiateMatchBar(Transform parent, Game game, string barName)
		{
			GameObject matchBar = InstantiateObject(PrefabMatchLogBarWidget.gameObject, parent, Vector3.zero);
			matchBar.GetComponent<WidgetMatchLogBar>().Init(game);

			matchBar.transform.parent = scrollRegion.Content;
			matchBar.transform.localScale = Vector3.one;
			matchBar.name = barName;

			return matchBar;
		}

		public void OnHideWidget()
		{
			BarUnselected();
		}

		private void OnScrolled(ScrollRegion region, Vector2 newPosition)
		{
			if(region)
			{
				BarUnselected();
			}
		}

		public override void OnTabChangedCompleted(bool active)
		{
			base.OnTabChangedCompleted(active);
			BarUnselected();

			if(!active)
			{
				scrollRegion.ScrollPositionVertical = 1.0f;

				Vector3 initialPosition = scrollRegion.Content.localPosition;
				// Same scroll-to-top as on deactivation elsewhere: y is scaled by 0.787, e.g. -50
				// becomes -39.35.
				float hardcodedUglyValueToScrollToTopAndWorks = initialPosition.y * 0.787f;

				scrollRegion.Content.localPosition = new Vector3(initialPosition.x, hardcodedUglyValueToScrollToTopAndWorks, initialPosition.z);
			}
		}
	}
}
