namespace TaldaRio
{
	/// <summary>
	/// Button of a CornerMenu: touching it folds the menu back.
	/// </summary>
	public class CornerMenuButton : Button, ICornerMenuButton
	{
		protected CornerMenu owner;

		public void InitForMenu(CornerMenu owner)
		{
			this.owner = owner;
		}

		public virtual void OnCornerMenuExpand(bool expand)
		{
		}

		protected override void NotifyTouched()
		{
			bool touched = TouchPending;
			base.NotifyTouched();
			if (touched && owner != null)
			{
				owner.Expand(false);
			}
		}
	}
}
