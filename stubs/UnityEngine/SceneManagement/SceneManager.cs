// Stands in for Unity's UnityEngine.SceneManagement (SceneManager, Scene): a scene is built by Engine.LoadSceneHook at the end of the frame it is asked for.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		static Scene s_Active;
		public static Scene GetActiveScene() => s_Active;
		internal static void Reset() { s_Active = default(Scene); }
		internal static void SetActive(string name) { s_Active = new Scene { name = name }; }
		public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName, null);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.RequestScene(sceneName, op);
			return op;
		}
	}
}
