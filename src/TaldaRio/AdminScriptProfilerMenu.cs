using System.Collections.Generic;
using System.Linq;

namespace TaldaRio
{
    /// <summary>
    /// Admin tab for the script profiler; the stat groups switched on are kept in the prefs as a
    /// comma separated list of type names.
    /// </summary>
    public class AdminScriptProfilerMenu : AdminMenuCategory<AdminScriptProfilerMenu>
    {
        public const string MENU_TITLE = "Script profiler";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminScriptProfilerMenu";

        public static AdminMenu.Category CreateCategory()
        {
            var category = new AdminMenu.Category();
            category.AdminOnly = true;
            category.Title = MENU_TITLE;
            category.PrefabResource = MENU_PREFAB;
            return category;
        }

        public static List<string> LoadEnabledGroups()
        {
            return Prefs.Get(GetPropKey("groups"), string.Empty).Split(',').Where(s => s.Length > 0).ToList();
        }
    }
}
