/// <summary>
/// Three-player versus popup that slides three backgrounds in and shrinks two VS sprites from 1.8
/// to 0.7. Only the right sprite's sequence closes the popup, though both notify the game scene.
/// </summary>
public class PopupGameDuelVs3 : PopupGameDuel
{
	protected override void OnStart()
	{
		base.OnStart();

		var left = this.GetChildSprite("BgLeft");
		RunBgAnimation(left);

		var center = this.GetChildSprite("BgCenter");
		RunBgAnimation(center);

		var right = this.GetChildSprite("BgRight");
		RunBgAnimation(right);

		var spriteVsLeft = this.GetChildSprite("SpriteVsLeft");
		spriteVsLeft.transform.localScale = new UnityEngine.Vector2(1.8f, 1.8f);
		RunVsAnimation(spriteVsLeft, 0.7f, false);

		var spriteVsRight = this.GetChildSprite("SpriteVsRight");
		spriteVsRight.transform.localScale = new UnityEngine.Vector2(1.8f, 1.8f);
		RunVsAnimation(spriteVsRight, 0.7f, true);
	}
}
