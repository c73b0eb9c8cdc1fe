/// <summary>
/// Pairs versus popup in which two backgrounds slide in and the VS sprite bounces from 2.5 to 1
/// before closing.
/// </summary>
public class PopupGameDuelVsPairs : PopupGameDuel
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
