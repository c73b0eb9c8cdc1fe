/*
 * Fills a duel player card with nickname, level and an avatar sized and placed from the card
 * sprite.
 */
using UnityEngine;
using TaldaRio;

public class GameDuelPlayerWidget : Node
{
    protected override void OnAwake()
    {
        base.OnAwake();
    }

    public void Init(long talsavikId, string nickName, long level)
    {
    GetChildLabel("LabelNickname").text = nickName;
    GetChildLabel("LabelLevel").text = level.ToString();
    SetAvatar(talsavikId);
    }

    public void SetAvatar(long talsavikId)
    {
        tk2dSprite sprite = GetComponent<tk2dSprite>();

        Bounds spriteSize = sprite.GetComponent<Renderer>().bounds;
        // Dividing the rendered bounds by local scale gives the unscaled size. For example, a
        // width of 2 at scale 0.5 gives 4, so the x offset is 0.04.
        float spriteWidth = spriteSize.size.x * (1/sprite.gameObject.transform.localScale.x);
        float spriteHeight = spriteSize.size.y * (1/sprite.gameObject.transform.localScale.y);
        
        float scale = 1.7f;
        Vector3 relativePos = new Vector2(spriteWidth * 0.01f,  spriteHeight * 0.092f);
        
        // The avatar sorts one order below the card sprite, so it draws behind the frame.
        sprite.GetComponent<Avatar>().InitImage(talsavikId, scale, scale, 0, relativePos, "Game popups", sprite.SortingOrder - 1);
    }
}
