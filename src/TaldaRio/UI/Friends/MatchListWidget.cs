/*
 * Each pooled element wraps the WidgetMatchLogBar on its object and reports taps through
 * OnSelected, and the list points every spawned element's OnSelected at BarSelected. Selecting an
 * element restores the previous one's handler, then swaps the new one's handler so that a second
 * tap unselects it. Dragging, a tab change or hiding the widget clears the selection and hides the
 * friend list's menu. Init must run before any selection, because it stores the friend list the
 * menu calls use.
 */
using TaldaRio.Extensions;
using TaldaRio.Model.Match;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
	/// <summary>
	/// Pooled element that shows one played match through the WidgetMatchLogBar on its object.
	/// </summary>
	[UIWidget("UICoreLib", "Friends", false, false)]
	[UIWidgetPooled(false, false, 10, -1, GameObjectPool.PoolBehaviorType.AutoGrow)]
	public class MatchListElementWidget : ScrollListPooledElement<Game>
	{
		public System.Action<MatchListElementWidget> OnSelected;

		private WidgetMatchLogBar bar;

		protected override void UpdateElements()
		{
			base.UpdateElements();
			bar.Init(Data);
		}

		protected override void CacheUiElements()
		{
			base.CacheUiElements();
			bar = this.GetOrAddComponent<WidgetMatchLogBar>();
			// The lambda reads OnSelected when the tap happens, so the list can change the handler
			// on each selection.
			bar.OnTouched = (_) => {
				if(OnSelected != null)
				{
					OnSelected(this);
				}
			};
		}

		public void Select()
		{
			bar.Select();
		}

		public void Unselect()
		{
			bar.Unselect();
		}
	}

	/// <summary>
	/// The match log tab of the friends panel: one element per game of the match list, with the
	/// same single selection and context menu as the friend list.
	/// </summary>
	[RequireComponent(typeof(TabContent))]
	[UIWidget(null, null, false, true)]
	public class MatchListWidget : ScrollListPooled<GameListProvider, MatchListElementWidget>
	{
		private MatchListElementWidget selectedBar;

		private WidgetFriendList widgetFriendList;

		public void Init(WidgetFriendList friendList)
		{
			widgetFriendList = friendList;
			OnDrag += (region, position) => BarUnselected();
			this.GetOrAddComponent<TabContent>().OnTabChanged += _ => BarUnselected();

			SetData(widgetFriendList.FriendListManager.MatchList);
		}

		protected override MatchListElementWidget SpawnNewItem(UITypes.IDataProvider data)
		{
			MatchListElementWidget item = base.SpawnNewItem(data);

			item.OnSelected = BarSelected;

			return item;
		}

		private void BarSelected(MatchListElementWidget barSelected)
		{
			(selectedBar).Map(bar => {
				bar.Unselect();
				// The previously selected element gets BarSelected back, so it can be chosen again
				// later.
				bar.OnSelected = BarSelected;
			});

			selectedBar = barSelected;

			selectedBar.Select();
			// A second tap on this element now unselects it instead of selecting it again.
			selectedBar.OnSelected = _ => BarUnselected();

			widgetFriendList.ShowMenu(selectedBar.transform, selectedBar.Data);
		}

		private void BarUnselected()
		{
			// Drags and tab changes call this even when nothing is selected, so it returns early
			// without hiding the menu.
			if(selectedBar == null) return;

			selectedBar.Unselect();
			selectedBar.OnSelected = BarSelected;

			selectedBar = null;

			widgetFriendList.HideMenu();
		}

		public void OnHideWidget()
		{
			BarUnselected();
		}
	}
}
