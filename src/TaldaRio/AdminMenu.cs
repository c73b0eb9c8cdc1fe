/*
 * Runs the in-game admin menu: one persistent panel with a button for each category tab and a
 * content area that shows one tab at a time. Open instantiates the menu prefab and stores it in
 * the static instance. On Awake the menu merges the built-in categories with those from project
 * settings, creates buttons for the ones the player may see, and shows the panel. Clicking a
 * button swaps the tab through OpenCategory. Close notifies the current tab, destroys the menu and
 * saves user settings, and the static queries read the same instance field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace TaldaRio {
	public class AdminMenu : AdminMenuWidget
	{
		public const string ADMIN_PROP_FORMAT = "game.admin.{0}.";

		/// <summary>
		/// Registers the built-in tabs once. The static field initializer for categories runs
		/// before this body, so the list already exists here. Buttons appear in this Add order,
		/// with settings categories appended after them.
		/// </summary>
		static AdminMenu()
		{
			categories.Add(AdminGameMenu.CreateCategory());
			categories.Add(AdminLogMenu.CreateCategory());
			categories.Add(AdminCampaignMenu.CreateCategory());
			categories.Add(AdminRemoteClientMenu.CreateCategory());
			categories.Add(AdminIntegrationsMenu.CreateCategory());
			categories.Add(AdminPerfMenu.CreateCategory());
			categories.Add(AdminFacebookMenu.CreateCategory());
			categories.Add(PrefsAdminMenu.CreateCategory());
			categories.Add(AdminMatchMenu.CreateCategory());
			categories.Add(AdminUrlMenu.CreateCategory());
			categories.Add(AdminScriptProfilerMenu.CreateCategory());
			categories.Add(AdminStoreMenu.CreateCategory());
			categories.Add(AdminBundlesMenu.CreateCategory());
			categories.Add(AdminGlobalPropertiesMenu.CreateCategory());
		}

		[HeaderAttribute("Basic Config")]
		public GameObject CategoryButtonPrefab;

		/// <summary>
		/// Shared by every menu instance. These Category objects are not copied, so their
		/// CategoryButton is reassigned each time a menu awakens.
		/// </summary>
		private static List<Category> categories = new List<Category>();
		private Category currentCategory;
		private IAdminMenuCategory currentSpawnedCategory;
		private static AdminMenu instance;

		private UnityEngine.UI.Button closeButton;
		private UnityEngine.UI.Button hideButton;
		private UnityEngine.UI.Button showButton;

		private RectTransform showButtonRect;
		private ScrollRect categoryPanel;
		private RectTransform contentPanel;
		private Text categoryTitle;
		private RectTransform mainPanel;
		private bool isHidden;

		[Serializable]
		public class Category : ICopyable<Category>
		{
			public string Title;
			public string PrefabResource;
			public bool AdminOnly;

			[NonSerialized]
			[HideInInspector]
			public UnityEngine.UI.Button CategoryButton;

			public string GetDisplayTitle()
			{
				// A category titled Store with AdminOnly set shows as "Store (A)".
				return AdminOnly ? Title + " (A)" : Title;
			}

			public Category GenerateCopy()
			{
				// CategoryButton is not copied, so a copy has no button until the menu builds one
				// for it.
				Category category = new Category();
				category.PrefabResource = PrefabResource.Copy();
				category.Title = Title.Copy();
				category.AdminOnly = AdminOnly;
				return category;
			}

			public GameObject LoadPrefab()
			{
				// Returns a fresh instance of the prefab, or logs a warning and returns null when
				// the resource cannot be loaded.
				var original = Redirector.LoadResource(PrefabResource);
				if (original != null)
					return (GameObject)UnityEngine.Object.Instantiate(original);
				else
					PSLog.W(CommonLogCategories.Core, true)(PSLog.Format("Failed to load admin category {0} from resource '{1}'", Title, PrefabResource));
				return null;
			}
		}

		protected override void OnAwake()
		{
			base.OnAwake();

			mainPanel = GetChild<RectTransform>("MainPanel", false);

			closeButton = GetChild<UnityEngine.UI.Button>("CloseButton", false);
			closeButton.onClick.AddListener(() => Close());

			hideButton = GetChild<UnityEngine.UI.Button>("HideButton", false);
			hideButton.onClick.AddListener(() => Show(false));

			showButton = GetChild<UnityEngine.UI.Button>("ShowButton", false);
			showButton.onClick.AddListener(() => Show(true));
			showButtonRect = showButton.GetComponent<RectTransform>();

			categoryPanel = GetChild<ScrollRect>("CategoryPanel", false);
			contentPanel = GetChild<RectTransform>("ContentPanel", false);
			categoryTitle = GetChild<Text>("CategoryTitleText", false);

			var adminSettings = BaseSettings<ProjectSettings>.GetInstance().GameSettings.AdminMenuSettings;
			// Building a new list keeps the static list from growing with settings categories.
			// Settings entries are copied, so button references are not written into the settings
			// data.
			var menuCategories = new List<Category>(categories);
			menuCategories.AddRange(adminSettings.Categories.GenerateListCopy());

			for (int i = 0; i < menuCategories.Count; ++i)
			{
				Category category = menuCategories[i];
				// Admin-only categories get a button only when the current player is an admin; all
				// other categories always get one.
				if (!category.AdminOnly || PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsPlayerAdmin())
				{
					var categoryButton = (Instantiate(CategoryButtonPrefab) as GameObject).GetComponent<UnityEngine.UI.Button>();
					categoryButton.transform.SetParent(categoryPanel.content, false);
					categoryButton.GetComponentInChildren<Text>().text = category.GetDisplayTitle();
					category.CategoryButton = categoryButton;
					// Because category is declared inside the loop, each delegate captures its own
					// category rather than the last one in the list.
					categoryButton.onClick.AddListener(delegate { OpenCategory(category); });
				}
			}

			Show(true);
		}

		private void OpenCategory(Category category)
		{
			// Clicking the category that is already open does nothing. Otherwise the previous tab
			// is told to close before its object is destroyed.
			if (currentCategory != category)
			{
				if (currentSpawnedCategory != null)
				{
					currentSpawnedCategory.OnClose();
					Utils.Destroy(currentSpawnedCategory.GetGameObject(), 0);
				}

				categoryTitle.text = category.Title;

				var categoryGameObject = category.LoadPrefab();
				if (categoryGameObject != null)
				{
					currentSpawnedCategory = categoryGameObject.GetComponent<IAdminMenuCategory>();
					// Passing false keeps the tab's layout local to the content panel.
					currentSpawnedCategory.GetGameObject().transform.SetParent(contentPanel, false);
					currentSpawnedCategory.OnOpen();
				}

				// The open category's button is disabled so it can't be reselected, and the
				// previously open one is enabled again.
				if (currentCategory != null)
					currentCategory.CategoryButton.interactable = true;
				category.CategoryButton.interactable = false;
				currentCategory = category;
			}
		}

		private void Show(bool show)
		{
			// Showing the panel hides the show button and the mini game. Hiding does the reverse,
			// leaving only the show button on screen.
			mainPanel.SetActive(show);
			showButton.SetActive(!show);
			isHidden = !show;
			if (show)
			{
				Scene.HideMiniGame();
			}
			else
			{
				Scene.ShowMiniGame();
			}
		}

		public static void Init()
		{
			if (BaseSettings<ProjectSettings>.GetInstance().GameSettings.AdminMenuSettings.OpenOnStartup)
				Open();
		}

		public static void Open()
		{
			// Only one menu can exist at a time; calling this while a menu is open does nothing.
			if (CanOpen())
			{
				var menuGo = UnityEngine.Object.Instantiate(Redirector.LoadResource("AdminMenu/AdminMenu")) as GameObject;
				instance = menuGo.GetComponent<AdminMenu>();
				instance.gameObject.MakePersistent();
			}
		}

		public static void Close()
		{
			if (instance != null)
			{
				// The tab gets OnClose first, because it lives under the content panel and is
				// destroyed together with the menu object.
				if (instance.currentSpawnedCategory != null)
					instance.currentSpawnedCategory.OnClose();
				Scene.ShowMiniGame();
				Utils.Destroy(instance.gameObject, 0f);
				GameClient.SaveUserSettings(null);
			}
		}

		public static bool CanOpen()
		{
			bool canOpen = instance == null;
			return canOpen;
		}

		public static bool CanShowMenuButton()
		{
			bool canShow = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.GetInstance().IsPlayerAdmin();
			return canShow;
		}

		public static bool IsOpen()
		{
			return instance != null;
		}

		public static bool IsShowing()
		{
			return instance != null && !instance.isHidden;
		}

		public static bool IsHidden()
		{
			return instance != null ? instance.isHidden : false;
		}

		public static bool IsInputBlocked(UI.UITypes.InputData inputData)
		{
			// IsHidden is checked first, so instance is known to be non-null before its show
			// button rect is read. Input is blocked only over the show button, and only while the
			// panel is hidden.
			return IsHidden() && RectTransformUtility.RectangleContainsScreenPoint(instance.showButtonRect, inputData.ScreenPos);
		}

		private void SendKillConnection()
		{
			PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.SendAdminCommand(new AdminCommands.AdminCommand(AdminCommands.AdminCommandType.KillConnection));
		}

		private void StartAdminServer()
		{
			PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.StartAdminServer();
		}

		private void StopAdminServer()
		{
			PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.StopAdminServer();
		}

		private bool IsAdminServerActive()
		{
			return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsAdminServerActive();
		}
	}
}
