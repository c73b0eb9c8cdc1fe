/// <summary>
/// Four-player versus popup that slides the four corner backgrounds in, then bounces the single VS
/// sprite from 2.5 to 1 before the popup closes itself.
/// </summary>
public class PopupGameDuelVs4 : PopupGameDuel
{
	protected override void OnStart()
	{
		base.OnStart();

		var up1 = this.GetSprite("BgUpLeft");
		RunBgAnimation(up1);

		var up2 = this.GetSprite("BgUpRight");
		RunBgAnimation(up2);

		var down1 = this.GetSprite("BgDownLeft");
		RunBgAnimation(down1);

		var down2 = this.GetSprite("BgDownRight");
		RunBgAnimation(down2);

		var spriteVs = this.GetSprite("SpriteVs");
		spriteVs.transform.localScale = new UnityEngine.Vector2(2.5f, 2.5f);
		RunVsAnimation(spriteVs, 1f, true);
	}
}
