/*
 * Plays a timed banner for all winners of a prize. Init starts three slide animations at once,
 * each on its own Node. The background slides in from the left, waits, slides out right, then
 * closes the popup. The prize image and the row of winner widgets each wait, slide to rest, hide
 * their speed sprite while resting, show it again and slide off. With these timings the image is
 * done at 1.8 s and the winners at 3.0 s, before the close at 3.4 s.
 */
using TaldaRio;
using Bingo.SFX;
using UnityEngine;
using TaldaRio.Extensions;

public class PopupBingoGameWinners : Popup {
	public GameObject WinnersWinnerWidgetPrefab;
	
	private tk2dSlicedSprite bg;
	private static float BG_MOVE = 0.4f;
	private static float BG_STAY = 2.6f;
	private tk2dSprite spritePriceImage;
	private tk2dTextMesh labelPrice;
	private static float PRICE_DELAY = 0.4f;
	private static float PRICE_MOVE = 0.4f;
	private static float PRICE_STAY = 0.6f;
	private static float WINNERS_DELAY = 1.2f;
	private static float WINNERS_MOVE = 0.4f;
	private static float WINNERS_STAY = 1f;
	private tk2dSprite spritePriceSpeed;
	private tk2dSprite spriteAvatarsSpeed;
	
	/// <summary>
	/// Half the camera's visible width, read once from the object named GameCamera; every
	/// off-screen start and end position is built from it.
	/// </summary>
	private float halfScreenWidth;
	
	protected override void OnAwake() {
		base.OnAwake();
		
		Closable = false;
		
		bg = GetChildSlicedSprite("Bg");
		spritePriceImage = GetChildSprite("SpritePriceImage");
		labelPrice = GetChildLabel("LabelPrice");
		spritePriceSpeed = GetChildSprite("SpritePriceSpeed");
		spriteAvatarsSpeed = GetChildSprite("SpriteAvatarsSpeed");
		
		halfScreenWidth = GameObject.Find("GameCamera").GetComponent<tk2dCamera>().ScreenExtents.width * 0.5f;
	}
	
	public void Init(BingoWinners winners) {
		// Only AnimBg closes the popup, so its 0.4 + 2.6 + 0.4 = 3.4 s bounds how long the other
		// two animations get.
		AnimBg();
		AnimPrice(winners);
		AnimWinners(winners);
	}
	
	private void AnimBg() {
		Vector3 startPos = bg.transform.localPosition;
		// Starts half the background's width plus half a screen left of rest; e.g. rest x 0, width
		// 800 and half-screen 512 give -912, back to 0, then out to 800.
		bg.transform.localPosition = new Vector2(startPos.x - bg.gameObject.GetSize().x*0.5f - halfScreenWidth, startPos.y);
		NodeActionMoveTo action1 = NodeActionMoveTo.Create(BG_MOVE, new Vector2(startPos.x, startPos.y));
		NodeActionDelay action2 = NodeActionDelay.Create(BG_STAY);
		NodeActionMoveTo action3 = NodeActionMoveTo.Create(BG_MOVE,
			new Vector2(startPos.x + bg.gameObject.GetSize().x, startPos.y));
		NodeActionInvoke action4 = NodeActionInvoke.Create(delegate {
			Close();
		});
		NodeActionSequence action = NodeActionSequence.Create(action1, action2, action3, action4);
		bg.GetComponent<Node>().RunAction(action);
	}
	
	private void AnimPrice(BingoWinners winners) {
		BingoGameClient client = gameClient as BingoGameClient;
		
		// Super bingo only plays its sound and sets its label; spritePriceImage keeps whatever
		// sprite it had.
		if (winners.SuperBingoCoins > 0L) {
			BingoSFX.PlayWinSuperBingo();
			labelPrice.text = Locales.GetInstance().Get("BingoGameScene.SuperBingo");
		} else {
			BingoWinners.Type priceType = winners.PriceType;
			if (client.IsInRookieRoom()) {
				TaldaRio.Analytics.UIAnalyticsEventBuilder eventBuilder =
					new TaldaRio.Analytics.UIAnalyticsEventBuilder();
				eventBuilder.SetUIAction(TaldaRio.Analytics.UIAction.SHOW);
				eventBuilder.SetUIType(TaldaRio.Analytics.UIType.TUTORIAL);
				eventBuilder.SetUITime(TaldaRio.Analytics.UITime.NONE);
				eventBuilder.SetWidgetName("Mobile_Rookie");
				eventBuilder.SetObjectDesc("Prize: {0}".Fmt(winners.PriceType.ToString()));
				PersistentSingleton<TaldaRio.Analytics.TalsavikAnalytics>.Instance.RegisterUIEvent(eventBuilder.Build());
			}
			// Images are shared by pairs: Line and Cuarta, DoubleLine and Quinta, Bingo and
			// Tombola. Line and DoubleLine have their own sounds, every other type plays the bingo
			// sound, and only Bingo uses the bingo voice.
			switch (priceType) {
				case BingoWinners.Type.Line:
					BingoSFX.PlayWinLine();
					
					BingoVoices.PlayBingoOther();
					
					spritePriceImage.SetSprite("image-line-cuarta");
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Line");
					break;
				case BingoWinners.Type.DoubleLine:
					BingoSFX.PlayWin2Lines();
					
					BingoVoices.PlayBingoOther();
					
					spritePriceImage.SetSprite("image-two-lines-quinta");
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.TwoLines");
					break;
				case BingoWinners.Type.Bingo:
					BingoSFX.PlayWinBingo();
					BingoVoices.PlayBingo();
					
					spritePriceImage.SetSprite("image-bingo-tombola");
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Bingo");
					break;
				case BingoWinners.Type.Duplo:
					BingoSFX.PlayWinBingo();
					
					BingoVoices.PlayBingoOther();
					
					spritePriceImage.SetSprite("image-duplo");
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Duplo");
					break;
				case BingoWinners.Type.Terna:
					BingoSFX.PlayWinBingo();
					
					BingoVoices.PlayBingoOther();
					
					spritePriceImage.SetSprite("image-terna");
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Terna");
					break;
				case BingoWinners.Type.Cuarta:
					BingoSFX.PlayWinBingo();
					
					BingoVoices.PlayBingoOther();
					
					spritePriceImage.SetSprite("image-line-cuarta");
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Cuarta");
					break;
				case BingoWinners.Type.Quinta:
					BingoSFX.PlayWinBingo();
					
					BingoVoices.PlayBingoOther();
					
					spritePriceImage.SetSprite("image-two-lines-quinta");
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Quinta");
					break;
				case BingoWinners.Type.Tombola:
					BingoSFX.PlayWinBingo();
					
					BingoVoices.PlayBingoOther();
					
					spritePriceImage.SetSprite("image-bingo-tombola");
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Tombola");
					break;
				case BingoWinners.Type.Tombolino:
					BingoSFX.PlayWinBingo();
					
					BingoVoices.PlayBingoOther();
					
					spritePriceImage.SetSprite("image-tombolino");
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Tombolino");
					break;
			}
		}
		
		// CALCULATE SIZES
		float priceImageWidth = spritePriceImage.GetMaxBounds().size.x*0.5f;
		// Read after SetSprite so the sizes match the chosen image: half the max bounds width and
		// half the sprite's own width.
		float priceImageImgWidth = spritePriceImage.GetBounds().size.x*0.5f;
		
		// Starts one full max width past the left edge. E.g. half-screen 512, max width 600 and
		// own width 200 give start -1112, rest -300 + 100 = -200, and exit 512 + 600 = 1112.
		spritePriceImage.transform.localPosition = new Vector2(-halfScreenWidth - priceImageWidth * 2.0f, spritePriceImage.transform.localPosition.y);
		float goTo = -priceImageWidth + priceImageImgWidth;
		
		NodeActionDelay action1 = NodeActionDelay.Create(PRICE_DELAY);
		NodeActionMoveTo action2 = NodeActionMoveTo.Create(PRICE_MOVE, new Vector2(goTo, spritePriceImage.transform.localPosition.y));
		NodeActionInvoke action3 = NodeActionInvoke.Create(delegate{
			spritePriceSpeed.GetComponent<MeshRenderer>().enabled = false;
		});
		NodeActionDelay action4 = NodeActionDelay.Create(PRICE_STAY);
		NodeActionInvoke action5 = NodeActionInvoke.Create(delegate{
			spritePriceSpeed.GetComponent<MeshRenderer>().enabled = true;
		});
		NodeActionMoveTo action6 = NodeActionMoveTo.Create(PRICE_MOVE, new Vector2(halfScreenWidth + priceImageWidth * 2.0f, spritePriceImage.transform.localPosition.y));
		NodeActionSequence action = NodeActionSequence.Create(action1, action2, action3, action4, action5, action6);
		spritePriceImage.GetComponent<Node>().RunAction(action);
	}
	
	private void AnimWinners(BingoWinners winner) {
		
		Vector2 pos;
		Bounds prefabBounds = spriteAvatarsSpeed.GetBounds();
		// Row layout: the first slot starts at 40% of the avatars sprite's width. Each widget's
		// left edge sits on pos.x, which then advances by 1.1 times its max width. E.g. sprite
		// width 100 and widgets 80 wide put centres at 80 and 168.
		pos = new Vector2(prefabBounds.size.x * 0.4f, 0.0f);
		
		int l = winner.IdWinners.Length;
		for (int i = 0; i < l; i++) {
			GameWinnersWinnerWidget widget = InstantiateObject(WinnersWinnerWidgetPrefab,
				spriteAvatarsSpeed.transform).GetComponent<GameWinnersWinnerWidget>();
			// Each widget shows only NumCardsWinners[i] * CoinsPerCard; super-bingo coins per card
			// are not added here.
			widget.Init(winner.IdWinners[i], winner.NickWinners[i], winner.NumCardsWinners[i] * winner.CoinsPerCard,
				winner.PriceType == BingoWinners.Type.Tombolino, true);
			widget.transform.localPosition = new Vector2(pos.x + widget.GetBounds().size.x * 0.5f, 0.0f);
			pos.x += widget.GetMaxBounds().size.x * 1.1f;
		}
		
		// Measured after the widgets are instantiated under spriteAvatarsSpeed; moving this above
		// the loop would measure the sprite before it holds them.
		float widthToHide = spriteAvatarsSpeed.GetMaxBounds().size.x*0.5f;
		float factorHidden = spriteAvatarsSpeed.GetBounds().size.x*0.5f;
		// Enters like the price image from one full max width past the left edge, but exits only
		// half its max width past the right edge.
		spriteAvatarsSpeed.transform.localPosition = new Vector2(-halfScreenWidth - widthToHide * 2.0f, spriteAvatarsSpeed.transform.localPosition.y);
		float goTo = -widthToHide + factorHidden;
		
		// The 1.2 s wait brings the row in at 1.6 s, after the price image rests at 0.8 s. It then
		// rests 1.0 s with its speed sprite hidden.
		NodeActionDelay action1 = NodeActionDelay.Create(WINNERS_DELAY);
		NodeActionMoveTo action2 = NodeActionMoveTo.Create(WINNERS_MOVE, new Vector2(goTo, spriteAvatarsSpeed.transform.localPosition.y));
		NodeActionInvoke action3 = NodeActionInvoke.Create(delegate{
			spriteAvatarsSpeed.GetComponent<MeshRenderer>().enabled = false;
		});
		NodeActionDelay action4 = NodeActionDelay.Create(WINNERS_STAY);
		NodeActionInvoke action5 = NodeActionInvoke.Create(delegate{
			spriteAvatarsSpeed.GetComponent<MeshRenderer>().enabled = true;
		});
		NodeActionMoveTo action6 = NodeActionMoveTo.Create(WINNERS_MOVE, new Vector2(halfScreenWidth + widthToHide, spriteAvatarsSpeed.transform.localPosition.y));
		NodeActionSequence action = NodeActionSequence.Create(action1, action2, action3, action4, action5, action6);
		spriteAvatarsSpeed.GetComponent<Node>().RunAction(action);
	}
}
