/*
 * Declares the Integrations admin menu category; CreateCategory builds a descriptor with its title
 * and prefab resource path, with AdminOnly turned off.
 */
namespace TaldaRio {

	public class AdminIntegrationsMenu : AdminMenuCategory<AdminIntegrationsMenu>
	{
		public const string MENU_TITLE = "Integrations";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminIntegrationsMenu";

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
