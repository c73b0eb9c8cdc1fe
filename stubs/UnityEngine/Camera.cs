// Stands in for Unity's Camera: draws nothing; screen and world map one to one (x, y unchanged) so taps land where objects are.
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		// the camera tagged MainCamera, else the first camera, else a new one
		public static Camera main
		{
			get
			{
				Camera[] all = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
				Camera main = all.FirstOrDefault(x => x.gameObject.tag == "MainCamera") ?? all.FirstOrDefault();
				if (main == null) { GameObject go = new GameObject("Main Camera") { tag = "MainCamera" }; main = go.AddComponent<Camera>(); }
				return main;
			}
		}
		public float orthographicSize { get; set; } = Screen.height / 2f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.SolidColor;
		public Color backgroundColor { get; set; } = Color.black;
		public float aspect => (float)Screen.width / Screen.height;
		public Vector3 ScreenToWorldPoint(Vector3 position) => position;
		public Vector3 WorldToScreenPoint(Vector3 position) => position;
		public Vector3 ViewportToWorldPoint(Vector3 p) => new Vector3(p.x * Screen.width, p.y * Screen.height, p.z);
	}

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
}
