/*
 * Resizes this node's sprite to cover its ProceduralBounds region and moves the node to that
 * region's center.
 */
using TaldaRio;
using TaldaRio.UI;
using UnityEngine;

public class WidgetMaskDinamic : Node
{
	protected override void OnStart()
	{
		base.OnStart();
		InitializeMaskRegion();
	}

	private void InitializeMaskRegion()
	{
		tk2dSprite component = GetComponent<tk2dSprite>();
		component.scale = new Vector2(0.1f, 0.1f);
		ProceduralBounds component2 = GetComponent<ProceduralBounds>();
		Bounds maxBounds = component2.GetMaxBounds();
		component.ReshapeBounds(maxBounds.min, maxBounds.max);
		// The position is set after reshaping, so the node is centered on the same bounds the
		// sprite was fitted to.
		base.transform.position = maxBounds.center;
	}
}
