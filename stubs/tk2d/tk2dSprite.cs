// Stands in for 2D Toolkit's tk2dSprite (a plain sprite; ReshapeBounds moves and rescales it to new bounds).
using UnityEngine;

public class tk2dSprite : tk2dBaseSprite
{
	// Grows the bounds by dMin at their lower corner and dMax at their upper corner, as tk2d does.
	public void ReshapeBounds(Vector3 dMin, Vector3 dMax)
	{
		var def = CurrentSprite;
		if (def == null || def.boundsData == null || def.boundsData.Length < 2) return;
		Vector3 oldSize = Vector3.Scale(def.boundsData[1], _scale);
		Vector3 oldMin = Vector3.Scale(def.boundsData[0], _scale) - 0.5f * oldSize;
		Vector3 newSize = oldSize + dMax - dMin;
		newSize.z = oldSize.z;
		Vector3 f = new Vector3(oldSize.x != 0 ? newSize.x / oldSize.x : 0, oldSize.y != 0 ? newSize.y / oldSize.y : 0, 1);
		Vector3 offset = dMin + oldMin - Vector3.Scale(oldMin, f);
		offset.z = 0;
		transform.position = transform.TransformPoint(offset);
		scale = Vector3.Scale(_scale, f);
	}
}
