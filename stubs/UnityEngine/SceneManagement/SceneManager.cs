// Stands in for Unity's UnityEngine.SceneManagement (SceneManager, Scene): scenes are built by Engine.LoadSceneHook.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex => Engine.BuildScenes.IndexOf(name);
		public bool isLoaded => name != null;
		public string path => name;
		public bool IsValid() => name != null;
		public GameObject[] GetRootGameObjects() => Engine.RootObjects.Where(g => !g.m_DontDestroy).ToArray();
		public int rootCount => GetRootGameObjects().Length;
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		static Scene s_Active;
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;
		public static int sceneCount => s_Active.name != null ? 1 : 0;
		public static int sceneCountInBuildSettings => Engine.BuildScenes.Count;
		public static Scene GetActiveScene() => s_Active;
		public static Scene GetSceneByName(string name) => s_Active.name == name ? s_Active : default(Scene);
		public static Scene GetSceneAt(int index) => s_Active;
		internal static void Reset() { s_Active = default(Scene); }
		internal static void SetActive(string name) { Scene old = s_Active; s_Active = new Scene { name = name }; activeSceneChanged?.Invoke(old, s_Active); }
		internal static void RaiseLoaded() => sceneLoaded?.Invoke(s_Active, LoadSceneMode.Single);
		static string Name(int index) => index >= 0 && index < Engine.BuildScenes.Count ? Engine.BuildScenes[index] : index.ToString();

		public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName, null);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(sceneName);
		public static void LoadScene(int sceneBuildIndex) => LoadScene(Name(sceneBuildIndex));
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(Name(sceneBuildIndex));
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation { m_Progress = 0.9f };
			Engine.RequestScene(sceneName, op);
			return op;
		}
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(Name(sceneBuildIndex));
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(Name(sceneBuildIndex));
	}
}
