namespace TaldaRio
{
    /// <summary>
    /// Admin tab for the log categories; each category's on/off state is kept in the prefs.
    /// </summary>
    public class AdminLogMenu : AdminMenuCategory<AdminLogMenu>
    {
        public const string MENU_TITLE = "Logs";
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
        /// Whether the category is switched on: as saved, or as the project settings list it.
        /// </summary>
        public static bool IsEnabledPref(LogCatItem item)
        {
            return Prefs.Get(GetPropKey(item.Category), item.Enabled);
        }
    }
}
