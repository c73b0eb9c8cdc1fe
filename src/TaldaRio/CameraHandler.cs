using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// A persistent camera behind every scene camera that draws nothing and clears the screen to
	/// black, so no stale image shows around the scene (letterbox) or while scenes change.
	/// </summary>
	public class CameraHandler : PersistentSingleton<CameraHandler, ShowInHierarchy>
	{
		private const float BACKGROUND_DEPTH = -100.0f;

		protected override void OnAwake()
		{
			base.OnAwake();

			var background = gameObject.AddComponent<Camera>();
			background.clearFlags = CameraClearFlags.SolidColor;
			background.backgroundColor = Color.black;
			background.cullingMask = 0;
			background.depth = BACKGROUND_DEPTH;
		}
	}
}
