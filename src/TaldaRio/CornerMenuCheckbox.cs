namespace TaldaRio
{
	/// <summary>
	/// Check box of a CornerMenu (a setting toggled from the menu); the menu stays open.
	/// </summary>
	public class CornerMenuCheckbox : CheckBox, ICornerMenuButton
	{
		public void InitForMenu(CornerMenu owner)
		{
		}

		public virtual void OnCornerMenuExpand(bool expand)
		{
		}
	}
}
