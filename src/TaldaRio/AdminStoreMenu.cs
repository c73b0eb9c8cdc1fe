/*
 * Declares the Store admin menu category; CreateCategory returns a new descriptor carrying its
 * title and prefab path, with AdminOnly false.
 */
namespace TaldaRio {

	public class AdminStoreMenu : AdminMenuCategory<AdminStoreMenu>
	{
		public const string MENU_TITLE = "Store";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminStoreMenu";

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
