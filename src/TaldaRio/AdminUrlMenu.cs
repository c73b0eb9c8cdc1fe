/*
 * Declares the Urls admin menu category; CreateCategory returns a fresh descriptor with its title
 * and prefab path, AdminOnly false.
 */
namespace TaldaRio {

	public class AdminUrlMenu : AdminMenuCategory<AdminUrlMenu>
	{
		public const string MENU_TITLE = "Urls";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminUrlMenu";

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
