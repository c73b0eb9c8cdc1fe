/*
 * Lists the downloaded asset bundles in the admin menu, one row per bundle. When the tab opens,
 * OnOpen instantiates the row prefab under the scroll content and wraps each row in a BundleView,
 * which fills the row's text and colours it by load state. The views are kept in bundleItems.
 */
using System.Collections.Generic;
using TaldaRio.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace TaldaRio
{
	public class AdminBundlesMenu : AdminMenuCategory<AdminBundlesMenu>
	{
		public const string MENU_TITLE = "Asset Bundles";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminBundlesMenu";

		/// <summary>
		/// Binds one bundle config to one row; the private Update is called only from the
		/// constructor, so the row shows the bundle's state at the moment the tab opened.
		/// </summary>
		private class BundleView
		{
			public readonly LocalBundleConfig Bundle;
			private readonly Text text;

			public BundleView(LocalBundleConfig bundle, GameObject logGo)
			{
				Bundle = bundle;
				text = GetChild<Text>(logGo, "BundleText");

				Update();
			}

			private void Update()
			{
				// For a bundle named Core at version 3 this shows "Core v3 " followed by its GUID.
				text.text = string.Format("{0} v{1} {2}", Bundle.BundleName, Bundle.Version, Bundle.GUID);

				text.color = Bundle == null || !Bundle.IsLoaded() ? Color.black : Color.green;
			}
		}

		public GameObject BundleViewPrefab;
		public ScrollRect BundlesPanel;
		private List<BundleView> bundleItems = new List<BundleView>();


		public static AdminMenu.Category CreateCategory()
		{
			var category = new AdminMenu.Category();
			category.AdminOnly = false;
			category.Title = MENU_TITLE;
			category.PrefabResource = MENU_PREFAB;
			return category;
		}

		public static bool IsEnabledPref(LogCatItem category)
		{
			// Outside play mode the item's own Enabled flag is returned; in play mode the stored
			// user setting decides.
			return Application.isPlaying == false ? category.Enabled : DebugUserSettings.IsLogEnabled(category);
		}

		public override void OnOpen()
		{
			base.OnOpen();

			// With no scroll panel assigned, the tab opens empty and no rows are built.
			if (BundlesPanel != null)
			{
				List<LocalBundleConfig> bundles = LocalBundleSettings.GetDownloadedBundles();

				foreach (LocalBundleConfig item in bundles)
				{
					GameObject logGo = Instantiate(BundleViewPrefab);
					// Passing false keeps the prefab's local layout instead of preserving its
					// world position under the new parent.
					logGo.transform.SetParent(BundlesPanel.content, false);

					bundleItems.Add(new BundleView(item, logGo));
				}
			}
		}
	}
}
