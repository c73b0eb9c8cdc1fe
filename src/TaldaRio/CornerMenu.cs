using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Corner button that folds out the menu buttons below it: a touch expands or collapses them,
	/// and every ICornerMenuButton child is bound to this menu and told of each change.
	/// </summary>
	public class CornerMenu : Button
	{
		public bool Expanded { get; private set; }

		ICornerMenuButton[] menuButtons;

		protected override void OnStart()
		{
			base.OnStart();

			menuButtons = GetComponentsInChildren<ICornerMenuButton>(true);
			foreach (ICornerMenuButton button in menuButtons)
			{
				button.InitForMenu(this);
			}
			Expand(false);
		}

		protected override void NotifyTouched()
		{
			base.NotifyTouched();
			Expand(!Expanded);
		}

		public void Expand(bool expand)
		{
			Expanded = expand;
			foreach (ICornerMenuButton button in menuButtons)
			{
				((Component)button).gameObject.SetActive(expand);
				button.OnCornerMenuExpand(expand);
			}
		}
	}
}
