namespace TaldaRio {

	public class AdminLogMenu : AdminMenuCategory<AdminLogMenu>
	{
		public const string MENU_TITLE = "Log Categories";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminLogMenu";

		public static AdminMenu.Category CreateCategory()
		{
			var category = new AdminMenu.Category();
			category.AdminOnly = false;
			category.Title = MENU_TITLE;
			category.PrefabResource = MENU_PREFAB;
			return category;
		}

		/// <summary>
		/// Whether the category is on: as saved from this menu, else as the log settings ship it.
		/// </summary>
		public static bool IsEnabledPref(LogCatItem item)
		{
			return Prefs.Get(GetPropKey(item.Category), item.Enabled);
		}
	}
}
