using System;
using System.IO;
using TaldaRio.Jobs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace TaldaRio
{
	/// <summary>
	/// Loads resources and scenes through the redirection tables of the project settings
	/// (ResourceSettings). The Game variants look under the game's own resource folder.
	/// </summary>
	public static class Redirector
	{
		private const string POPUPS_FOLDER = "Prefabs/Popups";
		private const string RESOURCES_FOLDER = "Resources/";

		private static ProjectSettings.ResourceSettingsEntry settings;

		private static ProjectSettings.ResourceSettingsEntry Settings
		{
			get
			{
				// Loading the project settings calls Init.
				if (settings == null)
				{
					BaseSettings<ProjectSettings>.GetInstance();
				}
				return settings ?? new ProjectSettings.ResourceSettingsEntry();
			}
		}

		public static void Init(ProjectSettings projectSettings)
		{
			settings = projectSettings.GameSettings.ResourceSettings;
		}

		/// <summary>
		/// A path as Resources takes it: forward slashes, relative to the Resources folder and,
		/// when asked, without extension.
		/// </summary>
		public static string NormalizePath(string path, bool removeExtension)
		{
			path = path.Replace('\\', '/');
			var resources = path.LastIndexOf(RESOURCES_FOLDER, StringComparison.Ordinal);
			if (resources >= 0)
			{
				path = path.Substring(resources + RESOURCES_FOLDER.Length);
			}
			path = path.Trim('/');
			if (removeExtension && Path.HasExtension(path))
			{
				path = path.Substring(0, path.Length - Path.GetExtension(path).Length);
			}
			return path;
		}

		private static string Redirect(string path)
		{
			path = NormalizePath(path, true);
			foreach (var entry in Settings.ResourceRedirectors)
			{
				if (NormalizePath(entry.Original, true) == path)
				{
					return NormalizePath(entry.Redirector, true);
				}
			}
			foreach (var entry in Settings.ResourceFolderRedirectors)
			{
				var folder = NormalizePath(entry.Original, false) + "/";
				if (path.StartsWith(folder, StringComparison.Ordinal))
				{
					return NormalizePath(entry.Redirector, false) + "/" + path.Substring(folder.Length);
				}
			}
			return path;
		}

		private static string RedirectScene(string sceneName)
		{
			foreach (var entry in Settings.SceneRedirectors)
			{
				if (entry.Original == sceneName)
				{
					return entry.Redirector;
				}
			}
			return sceneName;
		}

		private static string GamePath(string path)
		{
			return ProjectSettings.GetResourceFolder(false) + "/" + path;
		}

		public static Object LoadResource(string path)
		{
			return Resources.Load(Redirect(path));
		}

		public static T LoadResource<T>(string path) where T : Object
		{
			return Resources.Load<T>(Redirect(path));
		}

		public static Object LoadResourceGame(string path)
		{
			return LoadResource(GamePath(path));
		}

		public static T LoadResourceGame<T>(string path) where T : Object
		{
			return LoadResource<T>(GamePath(path));
		}

		public static ResourceRequest LoadResourceAsync(string path)
		{
			return Resources.LoadAsync(Redirect(path));
		}

		/// <summary>
		/// Loads on the main thread in a later frame, then hands the resource (null if missing) on.
		/// </summary>
		public static void LoadResourceAsync<T>(string path, Action<T> onLoaded) where T : Object
		{
			TaskRunner.QueueOnMainThread(() => onLoaded(LoadResource<T>(path)));
		}

		public static void LoadResourceAsyncGame<T>(string path, Action<T> onLoaded) where T : Object
		{
			LoadResourceAsync(GamePath(path), onLoaded);
		}

		/// <summary>
		/// Whether the resource is among those the settings list as available.
		/// </summary>
		public static bool Exists(string path)
		{
			return Settings.AvailableResources.Contains(Redirect(path));
		}

		public static bool GameExists(string path)
		{
			return Exists(GamePath(path));
		}

		public static bool PopupExists(string popupName)
		{
			return Exists(POPUPS_FOLDER + "/" + popupName);
		}

		public static bool PopupGameExists(string popupName)
		{
			return GameExists(POPUPS_FOLDER + "/" + popupName);
		}

		public static void LoadScene(string sceneName)
		{
			SceneManager.LoadScene(RedirectScene(sceneName));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return SceneManager.LoadSceneAsync(RedirectScene(sceneName), mode);
		}
	}
}
