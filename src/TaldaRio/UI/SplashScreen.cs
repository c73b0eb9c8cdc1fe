using UnityEngine;

namespace TaldaRio.UI
{
	/// <summary>
	/// The splash shown from start-up until the first scene is in place, with a loading bar. While
	/// the bar waits for real progress it creeps forward on an estimate, up to EST_LOADING_LIMIT.
	/// </summary>
	public class SplashScreen : PersistentSingleton<SplashScreen, ShowInHierarchy>
	{
		private const float EST_LOADING_SPEED = 0.1f;
		private const float EST_LOADING_LIMIT = 0.9f;
		private const string SORTING_LAYER = "System popups";

		public float LoadingProgress { get; private set; }

		private bool visible;
		private bool estimating;
		private GameObject loadingBar;

		private static SplashScreen Current
		{
			get { return IsDead ? null : _instance; }
		}

		protected override void OnAwake()
		{
			base.OnAwake();

			var splash = CreateChildGameObject("Splash");
			splash.transform.SetParent(transform, false);
			var image = splash.AddComponent<SpriteRenderer>();
			image.sprite = Resources.Load<Sprite>(ProjectSettings.SPLASH_FOLDER + "/" + ProjectSettings.GAME_SPLASH_ASSET);
			image.sortingLayerName = SORTING_LAYER;

			loadingBar = CreateChildGameObject("LoadingBar");
			loadingBar.transform.SetParent(transform, false);
			loadingBar.AddComponent<SpriteRenderer>().sortingLayerName = SORTING_LAYER;
			loadingBar.SetActive(false);

			visible = true;
		}

		protected override void OnLateUpdate()
		{
			base.OnLateUpdate();

			if (visible && estimating && LoadingProgress < EST_LOADING_LIMIT)
			{
				SetProgress(Mathf.Min(EST_LOADING_LIMIT, LoadingProgress + EST_LOADING_SPEED * Time.deltaTime));
			}
		}

		private void SetProgress(float progress)
		{
			// The bar never goes back.
			LoadingProgress = Mathf.Clamp01(Mathf.Max(LoadingProgress, progress));
			loadingBar.transform.localScale = new Vector3(LoadingProgress, 1.0f, 1.0f);
		}

		public static bool IsSplashVisible()
		{
			return Current != null && Current.visible;
		}

		public static void ShowLoadingBar()
		{
			if (IsSplashVisible())
			{
				Current.loadingBar.SetActive(true);
				Current.estimating = true;
				Current.SetProgress(0.0f);
			}
		}

		public static void UpdateLoadingProgress(float progress)
		{
			if (IsSplashVisible())
			{
				Current.SetProgress(progress);
			}
		}

		/// <summary>
		/// Stops the estimate; from here on only real progress moves the bar.
		/// </summary>
		public static void FinishEstLoading()
		{
			if (Current != null)
			{
				Current.estimating = false;
			}
		}

		public static void HideSplash()
		{
			if (IsSplashVisible())
			{
				Current.visible = false;
				Current.estimating = false;
				foreach (Transform child in Current.transform)
				{
					child.gameObject.SetActive(false);
				}
			}
		}
	}
}
