using TaldaRio;
using UnityEngine;

namespace Bingo
{
	/// <summary>
	/// Keeps its object at a point of the screen (a corner, an edge middle or the centre, as
	/// AnchorPoint says) plus AnchorOffsetPixels, whatever the screen size.
	/// </summary>
	public class PSAnchor : MonoBehaviour
	{
		public tk2dBaseSprite.Anchor AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
		public Vector2 AnchorOffsetPixels;

		void LateUpdate()
		{
			// The anchors run lower, middle, upper rows of left, centre, right.
			int anchor = (int)AnchorPoint;
			Rect screen = ScreenUtils.GetScreenRect();
			float x = screen.xMin + screen.width * (anchor % 3) / 2f + AnchorOffsetPixels.x;
			float y = screen.yMin + screen.height * (anchor / 3) / 2f + AnchorOffsetPixels.y;
			transform.position = new Vector3(x, y, transform.position.z);
		}
	}
}
