/*
 * A button inside a CornerMenu, set up with its owner and told when the menu expands or collapses.
 */
namespace TaldaRio {
	public interface ICornerMenuButton {
		void InitForMenu(CornerMenu owner);

		void OnCornerMenuExpand(bool expand);
	}
}
