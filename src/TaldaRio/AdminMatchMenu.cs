/*
 * Declares the Match admin menu category; CreateCategory returns a fresh descriptor holding its
 * title and prefab path, with AdminOnly off.
 */
namespace TaldaRio {

	public class AdminMatchMenu : AdminMenuCategory<AdminMatchMenu>
	{
		public const string MENU_TITLE = "Match";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminMatchMenu";

		public static AdminMenu.Category CreateCategory()
		{
			var category = new AdminMenu.Category();
			category.AdminOnly = false;
			category.Title = MENU_TITLE;
			category.PrefabResource = MENU_PREFAB;
			return category;
		}
	}
}
