/*
 * Widens the roll button's touch area while its chat is rolled up and showing a message box. The
 * area stretches right to the menu metro button's right edge, but points between the two virtual
 * limit transforms are rejected; in other states it falls back to the base hit test.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;
using UnityEngine;

public class WidgetChatRollButton : TaldaRio.Button
{
	private WidgetChat parentChat;

	private Transform limitLeft;

	private Transform limitRight;

	protected override void OnAwake()
	{
		base.OnAwake();
		parentChat = GetComponentInParent<WidgetChat>();
		limitLeft = GetTransform("VirtualLimitLeft");
		limitRight = GetTransform("VirtualLimitRight");
	}

	public override bool ContainsPoint(Vector2 point)
	{
		if (!ComponentExt.IsVisible(this) || Disabled)
		{
			return false;
		}
		// Re-resolves the parent chat lazily in case OnAwake ran before the button had a
		// WidgetChat ancestor.
		if ((UnityEngine.Object)parentChat == (UnityEngine.Object)null)
		{
			parentChat = GetComponentInParent<WidgetChat>();
		}
		Bounds maxBounds = GetMaxBounds();
		if ((UnityEngine.Object)parentChat != (UnityEngine.Object)null && (UnityEngine.Object)Node.CurrentScene.MenuMetroButton != (UnityEngine.Object)null && (UnityEngine.Object)parentChat.CurrentMessageBox != (UnityEngine.Object)null && !parentChat.IsChatUnrolled)
		{
			// Only x is compared, so any point whose x lies between the two limits is excluded,
			// whatever its y.
			if (point.x >= limitLeft.position.x && point.x <= limitRight.position.x)
			{
				return false;
			}
			Bounds bounds = Node.CurrentScene.MenuMetroButton.GetBounds();
			// A zero-size bounds at the metro button's right edge: a center x of 5 with an extent
			// of 1 gives x = 6. Encapsulating it stretches the hit area out to that edge.
			maxBounds.Encapsulate(new Bounds(new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y, bounds.center.z), Vector3.zero));
			return maxBounds.Contains2D(point);
		}
		return base.ContainsPoint(point);
	}
}
