// Stands in for 2D Toolkit's tk2dCamera and tk2dCameraAnchor: a pixel-perfect camera (one unit is one screen pixel) and objects pinned to its edges.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public Camera ScreenCamera => GetComponent<Camera>();

	// The visible area around the camera's position, in world units.
	public Rect ScreenExtents => new Rect(-Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width, Screen.height);
	public Rect NativeScreenExtents => ScreenExtents;
}

public class tk2dCameraAnchor : MonoBehaviour
{
	[SerializeField] tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.UpperLeft;
	[SerializeField] Vector2 offset;
	Camera anchorCamera; // set by the game; not serialized here, so a placeholder anchor gets no blank camera of its own

	public tk2dBaseSprite.Anchor AnchorPoint { get { return anchor; } set { anchor = value; Place(); } }
	public Vector2 AnchorOffsetPixels { get { return offset; } set { offset = value; Place(); } }
	public Camera AnchorCamera { get { return anchorCamera; } set { anchorCamera = value; Place(); } }

	void Update() { Place(); }

	void Place()
	{
		if (!anchorCamera) return;
		var tk = anchorCamera.GetComponent<tk2dCamera>();
		float h = anchorCamera.orthographicSize * 2, w = h * anchorCamera.aspect;
		Rect r = tk ? tk.ScreenExtents : new Rect(-w * 0.5f, -h * 0.5f, w, h);
		int a = (int)anchor;
		Vector3 cam = anchorCamera.transform.position;
		transform.position = new Vector3(cam.x + r.xMin + r.width * (a % 3) * 0.5f + offset.x, cam.y + r.yMin + r.height * (a / 3) * 0.5f + offset.y, transform.position.z);
	}
}
