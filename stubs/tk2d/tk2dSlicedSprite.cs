// Stands in for 2D Toolkit's tk2dSlicedSprite (a nine-sliced sprite stretched to its dimensions, in pixels).
using UnityEngine;

public class tk2dSlicedSprite : tk2dBaseSprite
{
	[SerializeField] Vector2 _dimensions = new Vector2(50, 50);
	[SerializeField] Anchor _anchor = Anchor.LowerLeft;

	public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; UpdateBounds(); } }

	public override Bounds GetBounds()
	{
		int a = (int)_anchor;
		Vector3 size = new Vector3(_dimensions.x * _scale.x, _dimensions.y * _scale.y, 0);
		Vector3 min = new Vector3(-size.x * (a % 3) * 0.5f, -size.y * (a / 3) * 0.5f, 0);
		return new Bounds(min + size * 0.5f, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), 0));
	}
}
