using System;
using System.Collections.Generic;
using System.Linq;

namespace TaldaRio {

	public class AdminScriptProfilerMenu : AdminMenuCategory<AdminScriptProfilerMenu>
	{
		public const string MENU_TITLE = "Script Profiler";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminScriptProfilerMenu";
		private const string ENABLED_GROUPS_PROP = "enabledGroups";

		public static AdminMenu.Category CreateCategory()
		{
			var category = new AdminMenu.Category();
			category.AdminOnly = false;
			category.Title = MENU_TITLE;
			category.PrefabResource = MENU_PREFAB;
			return category;
		}

		/// <summary>
		/// The class names of the stat groups saved as enabled (comma separated); none by default.
		/// </summary>
		public static List<string> LoadEnabledGroups()
		{
			return Prefs.Get(GetPropKey(ENABLED_GROUPS_PROP), string.Empty)
				.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}
	}
}
