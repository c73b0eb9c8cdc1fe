/*
 * Shows and shares a screenshot. Init starts a coroutine that, at end of frame, reads the whole
 * screen into an RGB24 texture, writes it as PNG to the given path and shows it as a sprite. The
 * coroutine then sizes the background and button strip around the sprite and tweens the popup up
 * from its off-screen start. The share button passes that same path, with localized title and body
 * texts, to the share controller.
 */
using UnityEngine;
using System.Collections;
using TaldaRio;
using TaldaRio.Extensions;
using System.IO;

public class PopupShareScreenshot : Popup
{
	public SpriteRenderer screenshotPlaceholder;
	private Button shareButton;
	private Button closeButton;
	/// <summary>
	/// Extra size added around the sprite's extents when laying out the background and button
	/// strip.
	/// </summary>
	private float Padding = 20f;

	protected override void OnAwake ()
	{
		base.OnAwake ();
		closeButton = GetChildButton("ButtonClose");
		shareButton = GetChildButton("ButtonShare");

		if (closeButton){
			closeButton.OnTouched = delegate(Button _) {
				this.Close();
			};
		}

	}
	
	public void Init(string screenshotPath)
	{
		StartCoroutine (LoadScreenShot (screenshotPath));
		this.shareButton.OnTouched = delegate(Button _) 
		{
			string gameName = TaldaRio.StringUtils.Capitalize(!TaldaRio.FacebookSDK.FacebookController.GameName.Equals("chupate") ? TaldaRio.FacebookSDK.FacebookController.GameName : "luno");

			PersistentSingleton<PriroVio.PSPluginController, ShowInHierarchy>.Instance.ShareController.ShareScreenShot(screenshotPath, Singleton<Locales, SingletonNoFeatures>.Instance.Get("FacebookFeed.placeholder1-title", gameName), Singleton<Locales, SingletonNoFeatures>.Instance.Get("FacebookFeed.placeholder1-body", gameName));
		};
	}

	IEnumerator LoadScreenShot(string screenshotPath)
	{
		// ReadPixels needs the frame's rendering finished, so the capture waits for end of frame.
		yield return new WaitForEndOfFrame();
		
		Texture2D screenImage = new Texture2D((int)Screen.width, (int)Screen.height, TextureFormat.RGB24, false);
		
		screenImage.ReadPixels (new Rect (0, 0, Screen.width, Screen.height), 0, 0);
		
		screenImage.Apply ();
		
		var bytes = screenImage.EncodeToPNG ();
		File.WriteAllBytes(screenshotPath, bytes);

		
		//Create sprite
		Rect rect = new Rect (0, 0, (float)screenImage.width, (float)screenImage.height);
		var currentScene = GameController.GetCurrentScene ();
		bool is4X3AspectRatio = currentScene != null && currentScene.AspectRatio == ScreenAspectRatio.Ratio4X3;
		// Lower pixels-per-unit gives a larger sprite: 4:3 scenes use 3, others 2.2. For example,
		// a 1024-pixel-wide capture is about 341 units wide at 3 and about 465 at 2.2.
		float pixelsPerUnit = is4X3AspectRatio ? 3 : 2.2f;

		Sprite sprite = Sprite.Create (screenImage, rect, new Vector2(.5f, .5f), pixelsPerUnit);

		this.screenshotPlaceholder.material.mainTexture = screenImage;
		this.screenshotPlaceholder.sprite = sprite;

		var bg = this.GetChildGameObject("Background").GetComponent<tk2dSlicedSprite>();
		// Uses extents, which are half the sprite size. For example, a sprite 465 units wide gives
		// a background width of about 232.5 + 20.
		bg.dimensions = new Vector2(sprite.bounds.extents.x + Padding, sprite.bounds.extents.y + Padding);

		var buttonBg = this.GetChildGameObject ("ButtonBg").GetComponent<tk2dSlicedSprite> ();
		buttonBg.dimensions = new Vector2 (sprite.bounds.extents.x + Padding, this.shareButton.GetComponent<tk2dSlicedSprite> ().dimensions.y + Padding);

		buttonBg.transform.localPosition = (Vector2)new Vector2 (0, -bg.dimensions.y + Padding);
		this.closeButton.transform.localPosition = (Vector2)new Vector2 (bg.dimensions.x, bg.dimensions.y);
		this.shareButton.transform.localPosition = (Vector2)new Vector2 (0, -bg.dimensions.y);

		// The slide-in starts here, after layout, from the y = -1000 position set by IntroTween.
		NodeActionMoveTo moveIn = NodeActionMoveTo.Create(1.0f, new Vector2(0, buttonBg.dimensions.y - Padding), false, Interpolator.Elastic06OutInst);
		RunAction (moveIn);

	}

	public override void IntroTween ()
	{
		// Only parks the popup off-screen; the actual move-in runs from LoadScreenShot once the
		// layout is known.
		this.transform.position = new Vector3 (0, -1000, 0);
	}
}
