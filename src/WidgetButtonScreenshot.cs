/*
 * A screenshot button. On touch it disables itself, sets the path to screenshot.png under the
 * persistent data path, and flashes a full-screen white sprite that fades out over 0.15 seconds.
 * When the fade ends, the sprite is destroyed, a share popup opens with that path, and the button
 * is enabled again. In rookie rooms it hides itself when configured to.
 */
using TaldaRio;
using TaldaRio.Extensions;

using System;
using UnityEngine;
using Settings = TaldaRio.Settings;

public class WidgetButtonScreenshot : Button
{
	private GameObject screenshotDim;
	private string screenShotPath;
	private float timeToWait = 5f;
    
	protected override void OnStart()
	{
		base.OnStart();

		OnTouched = delegate (Button button)
					{
						Disable();
						screenShotPath = Utils.CombinePaths(Application.persistentDataPath, "screenshot.png");
						ShowScreenshotDim();
					};

		bool rookieHide = Settings.DefaultGameServerSettings.Options.RookieHideButtons;
		if(rookieHide) {
			var room = gameClient.GetRoomVariables("r");
			bool IsInRookie = room != null && room.GetBool("rookie", false);

			this.SetActive(!IsInRookie);
		}
	}

	private void ShowScreenshotDim() 
	{
		try {
			// Any earlier flash object is destroyed first, so only one exists at a time.
			if(this.screenshotDim != null ) {

				UnityEngine.Object.Destroy(this.screenshotDim);
				this.screenshotDim = null;
			}
		}finally {
			this.screenshotDim = null;
		}


		// A 1x1 white texture at 1 pixel per unit becomes screen-sized through the scale set
		// below.
		Texture2D screenshot = new Texture2D(1, 1);	
		screenshot.SetPixel(0, 0, Color.white);
		screenshot.Apply();
		screenshotDim =  new GameObject("ScreenshotDim");
		SpriteRenderer sRSpriteDim = screenshotDim.AddComponent<SpriteRenderer>();
		Rect spriteRect = new Rect(0, 0, screenshot.width, screenshot.height);
		Sprite sprite = Sprite.Create(screenshot, spriteRect, new Vector2(0.5f, 0.5f), 1f);

		// The flash is drawn on the "System popups" sorting layer.
		sRSpriteDim.sortingLayerName = "System popups";
		sRSpriteDim.sortingOrder = 0;
		sRSpriteDim.material.mainTexture = screenshot;
		sRSpriteDim.sprite = sprite;
		
		var color = Color.white;
		color.a = 1;
		sRSpriteDim.color = color;
		
		var position = Vector3.zero;
		screenshotDim.transform.position = position;
		
		var cam = ScreenUtils.GetGameCamera().GetComponent<tk2dCamera>();
		// Scaling by the tk2d camera's screen extents stretches the single pixel to cover the
		// whole view.
		screenshotDim.transform.localScale = new Vector3(cam.ScreenExtents.width, cam.ScreenExtents.height, 1);

		// The fade starts at once; the popup and re-enabling wait for it to finish.
		HideScreenshotDim(delegate
		{
			this.OpenPopup<PopupShareScreenshot>(p => p.Init(screenShotPath));
			Enable();
		});
	}
    
    private void HideScreenshotDim(Action onFinished = null)
	{
		// Without a flash object, the callback runs immediately.
		if(screenshotDim != null)
		{
			var node = screenshotDim.GetOrAddComponent<Node>();

			var dimAction = NodeActionFadeOut.Create(.15f, null);
			// In the sequence, the destroy step runs after the fade, and onFinished fires only
			// when the whole sequence ends.
			var destroyObject = NodeActionInvoke.Create(delegate { UnityEngine.Object.Destroy(screenshotDim); });

			node.RunAction(NodeActionSequence.Create(dimAction, destroyObject)
                                        .OnFinish(delegate(NodeAction action)
													{
														if(onFinished != null)
															onFinished();
													}));
		}
		else if(onFinished != null)
			onFinished();
	}
}
