/*
 * Declares the Performance admin menu category; CreateCategory returns a new descriptor with its
 * title and prefab resource, AdminOnly left false.
 */
namespace TaldaRio {

	public class AdminPerfMenu : AdminMenuCategory<AdminPerfMenu>
	{
		public const string MENU_TITLE = "Performance";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminPerfMenu";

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
