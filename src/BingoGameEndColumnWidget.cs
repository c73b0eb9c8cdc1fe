/*
 * Fills one game-end popup column for a single prize: the ball number, a super bingo band when
 * that prize has a super bingo bonus, and the winner's avatar, nickname and coins. With several
 * winners it cycles through them on the avatar, changing avatar, nickname and coins together.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System;

public class BingoGameEndColumnWidget : Node
{
	public void Init(BingoWinners winners)
	{
		var spriteBall = GetChildSprite("SpriteBall");
		var labelBallValue = GetChildLabel("LabelBallValue");

		// Values

		labelBallValue.text = winners.Ball.ToString();			

		// A positive super bingo amount hides the normal band and icon and shows the super bingo
		// band.
		if (winners.SuperBingoCoinsPerCard > 0)
        {
			GetChildSprite("Band").SetActive(false);
			GetChildSprite("SpriteIcon").SetActive(false);
			GetChildSprite("SuperBingoBand").SetActive(true);       
        }
        else
        {
			GetChildSprite("SuperBingoBand").Map(s =>
			{
				s.gameObject.SetActive(false);
			});
        }
		var        labelNick = GetChildLabel ("LabelNick");
		var        labelCoins = GetChildLabel ("LabelCoins");
		var        avatarImage = GetChildAvatar ( "Avatar");
		               
		// Three queues advance in step, so id, nickname and card count stay matched only if the
		// arrays have equal length.
		LoopQueue<long> loopIds   = LoopQueue<long>.FromArray( winners.IdWinners);
		LoopQueue<string>    loopNick = LoopQueue<string>.FromArray( winners.NickWinners);
		LoopQueue<byte>      loopCards = LoopQueue<byte>.FromArray( winners.NumCardsWinners);
		
		
		InitAvatar( avatarImage, loopIds.Next ());
		labelNick.text =    loopNick.Next();
		
		if(labelCoins != null)
		{
			// For example CoinsPerCard 100 plus SuperBingoCoinsPerCard 50 for a winner with 2
			// cards shows 300.
			labelCoins.text   = ((winners.CoinsPerCard + winners.SuperBingoCoinsPerCard) * loopCards.Next()).ToString();
		}
		
		NodeActionBlock blockAction = new NodeActionBlock();
		

		// As in the pot widget, blockAction holds the loop until the next image loads, and
		// nickname and coins change in that callback so they appear with their avatar.
		NodeAction action = loopIds.Count <= 1 ? (NodeAction)NodeActionFadeIn.Create(1.0f) :
			NodeActionSequence.Create(
				NodeActionFadeIn.Create(1.3f),
												NodeActionFadeOut.Create(1.3f) ,
												NodeActionInvoke.Create(()=>
				                      {
					blockAction.Block = true;
					
					InitAvatar(avatarImage, loopIds.Next(),(show,obj)=>
				           {
						labelNick.text =  loopNick.Next();
						
						if(labelCoins != null)
						{
							labelCoins.text =  ((winners.CoinsPerCard + winners.SuperBingoCoinsPerCard) * loopCards.Next()).ToString();
						}

                        blockAction.Unblock();
					});
				}),
				blockAction
			)
			.Repeat(repeat: true);
		
		avatarImage.StopAllActions();
		avatarImage.RunAction( action);  
	}
	
	void InitAvatar(Avatar avatar, long talsavikId, Action<bool, UnityEngine.GameObject> onCompleted = null)
	{
		// The image goes in the Game popups layer, one sorting order below the avatar object.
		avatar.InitImage(talsavikId, 1.35f, 1.35f, 0, UnityEngine.Vector2.zero, "Game popups", avatar.gameObject.GetSortingOrder() - 1, onCompleted: onCompleted);

	}
} 
