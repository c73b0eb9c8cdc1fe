/// <summary>
/// Two-player versus popup that slides the left and right backgrounds in and bounces the VS sprite
/// from 2.5 to 1, then closes.
/// </summary>
public class PopupGameDuelVs2 : PopupGameDuel
{
	protected override void OnStart()
	{
		base.OnStart();

		var left = this.GetSprite("BgLeft");
		RunBgAnimation(left);

		var right = this.GetSprite("BgRight");
		RunBgAnimation(right);

		var spriteVs = this.GetSprite("SpriteVs");
		spriteVs.transform.localScale = new UnityEngine.Vector2(2.5f, 2.5f);
		RunVsAnimation(spriteVs, 1f, true);
	}
}
