// The admin tabs that only register themselves in AdminMenu.
namespace TaldaRio
{
    /// <summary>
    /// Admin tab: the SDK integrations (their settings are kept under its prop keys).
    /// </summary>
    public class AdminIntegrationsMenu : AdminMenuCategory<AdminIntegrationsMenu>
    {
        public const string MENU_TITLE = "Integrations";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminIntegrationsMenu";

        public static AdminMenu.Category CreateCategory()
        {
            var category = new AdminMenu.Category();
            category.AdminOnly = true;
            category.Title = MENU_TITLE;
            category.PrefabResource = MENU_PREFAB;
            return category;
        }
    }

    /// <summary>
    /// Admin tab: performance figures.
    /// </summary>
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

    /// <summary>
    /// Admin tab: match tests.
    /// </summary>
    public class AdminMatchMenu : AdminMenuCategory<AdminMatchMenu>
    {
        public const string MENU_TITLE = "Match";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminMatchMenu";

        public static AdminMenu.Category CreateCategory()
        {
            var category = new AdminMenu.Category();
            category.AdminOnly = true;
            category.Title = MENU_TITLE;
            category.PrefabResource = MENU_PREFAB;
            return category;
        }
    }

    /// <summary>
    /// Admin tab: the server addresses in use.
    /// </summary>
    public class AdminUrlMenu : AdminMenuCategory<AdminUrlMenu>
    {
        public const string MENU_TITLE = "URLs";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminUrlMenu";

        public static AdminMenu.Category CreateCategory()
        {
            var category = new AdminMenu.Category();
            category.AdminOnly = true;
            category.Title = MENU_TITLE;
            category.PrefabResource = MENU_PREFAB;
            return category;
        }
    }

    /// <summary>
    /// Admin tab: store tests.
    /// </summary>
    public class AdminStoreMenu : AdminMenuCategory<AdminStoreMenu>
    {
        public const string MENU_TITLE = "Store";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminStoreMenu";

        public static AdminMenu.Category CreateCategory()
        {
            var category = new AdminMenu.Category();
            category.AdminOnly = true;
            category.Title = MENU_TITLE;
            category.PrefabResource = MENU_PREFAB;
            return category;
        }
    }
}
