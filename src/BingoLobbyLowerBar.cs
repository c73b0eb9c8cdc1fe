/*
 * On 4:3 screens, moves each transform in ObjectsToMove under the IosVps slot with the same index
 * and resets its local position and scale, so it takes that slot's placement. Nothing changes
 * unless both lists are set, non-empty and equal in length.
 */
using UnityEngine;
using System;
using TaldaRio;
using TaldaRio.Extensions;

public class BingoLobbyLowerBar : Node {
	public System.Collections.Generic.List<Transform> IosVps;
	public System.Collections.Generic.List<Transform> ObjectsToMove;
	protected override void OnStart ()
	{
		base.OnStart ();
		var scene = GameController.Instance.CurrentScene;
		var isAspectRatio4x3 = scene != null && GameController.Instance.CurrentScene.AspectRatio == ScreenAspectRatio.Ratio4X3;
		// Updates the position of the lobby buttons if the device has an aspect ratio of 4/3
		if (isAspectRatio4x3 && IosVps != null && ObjectsToMove != null && IosVps.Count > 0 && ObjectsToMove.Count == IosVps.Count ) {
			for(int i=0; i<IosVps.Count; i++) {
				ObjectsToMove[i].Map(o => {
					// A null slot keeps the object's current parent, but its position and scale
					// are still reset.
					if(IosVps[i] != null)
					{
						o.parent = IosVps[i];
					}
					o.localPosition = Vector3.zero;
					o.localScale = Vector3.one;
				});
			}
		}
	}
}
