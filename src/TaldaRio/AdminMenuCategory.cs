using UnityEngine;

namespace TaldaRio {
	/// <summary>
	/// Base AdminMenu tab
	/// </summary>
	public abstract class AdminMenuCategory<T> : AdminMenuWidget, IAdminMenuCategory
		where T : AdminMenuCategory<T>
	{
		/// <summary>
		/// Common base for a menu tab; T is the concrete tab type and gives each tab its own
		/// property key prefix.
		/// </summary>
		[HideInInspector]
		public AdminMenu ParentMenu;

		public virtual void OnOpen()
		{
		}

		public virtual void OnClose()
		{
		}

		public GameObject GetGameObject()
		{
			return gameObject;
		}

		/// <summary>
		/// Static in a generic class, so there is one cache per tab type.
		/// </summary>
		private static string cachedPropRoot;

		/// <summary>
		/// Builds the settings key for this tab. For a tab type TaldaRio.AdminStoreMenu and key "x"
		/// the result is "game.admin.TaldaRio.AdminStoreMenu.x".
		/// </summary>
		public static string GetPropKey(string key)
		{
			if (cachedPropRoot == null)
			{
				var refType = typeof(T);
				cachedPropRoot = string.Format(AdminMenu.ADMIN_PROP_FORMAT, refType.ToString());
			}
			return cachedPropRoot + key;
		}
	}

}
