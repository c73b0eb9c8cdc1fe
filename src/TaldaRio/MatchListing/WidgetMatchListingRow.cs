/*
 * A pooled row that shows one MatchListing. It displays the bet amount with a coin sprite picked
 * by bet size, the player count, and pairs and fast/classic labels. Its background colour
 * alternates by IsPairListing, and its join button joins the room.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.MatchListing
{
	[UI.UIWidget("UICoreLib", "MatchListing", false, false)]
	[UI.UIWidgetPooled(false, false, 10, -1)]
	public class WidgetMatchListingRow : UI.ScrollListPooledElement<MatchListing> {
		[Header("WidgetMatchListingRow")]
		public Color[] BgColors = new Color[2];
		
		protected override void CacheUiElements()
		{
			base.CacheUiElements();
			this.IncSortingOrderRecursively(gameObject.GetParentSortingOrder());
		}
		
		protected override void UpdateElements() {
			base.UpdateElements();
			
			GetChildLabel("LabelPotAmount").text = Data.Bet.ToStringLocale();
			GetChildSprite("SpritePotAmount").SetSprite($"coins-bet-{GetPotAmountSpriteByBet(Data.Bet)}");
			GetChildSprite("SpritePairsPlayers").SetVisible(Data.IsPairs);
			GetChildSprite("SpriteMatchType").SetSprite(Data.IsFast ? "turbo" : "classic");
			GetChildLabel("LabelNumPlayers").text = $"{Data.NumPlayers}";

			// Assigned with = so that a reused pooled row replaces the previous listing's handler
			// instead of stacking another one.
			GetChildButton("ButtonJoin").OnTouched = _ => Data.JoinRoom();
			GetComponent<tk2dSprite>().color = Data.IsPairListing ? BgColors[0] : BgColors[1];

			GetChildLabel("LabelTitlePlayers").text = Locales.Instance.Get(Data.IsPairs
				? "MiniGameInfo.typePairs" : "PopupCreateGame.players");
			GetChildLabel("LabelTitleMatchType").text = Locales.Instance.Get(Data.IsFast
				? "MiniGameInfo.typeTurbo" : "MinigameInfo.typeNormal");
		}

		/// <summary>
		/// Maps a bet to a sprite tier from 1 to 5 using four ascending thresholds, falling back to
		/// built-in thresholds when settings give none. For example, with the defaults a bet of
		/// 50000 is at least 30000 but below 80000, giving tier 3 and the sprite "coins-bet-3".
		/// </summary>
		private int GetPotAmountSpriteByBet(long dataBet)
		{
			var betSpriteSegments = Settings.DefaultGameServerSettings.BetSpriteSegments;
			betSpriteSegments = betSpriteSegments == null || betSpriteSegments.Length == 0
				? new[] { 13000, 30000, 80000, 150000 }
				: betSpriteSegments;
			
			if (dataBet >= betSpriteSegments[3])
			{
				return 5;
			}
			if (dataBet >= betSpriteSegments[2])
			{
				return 4;
			}
			if (dataBet >= betSpriteSegments[1])
			{
				return 3;
			}
			if (dataBet >= betSpriteSegments[0])
			{
				return 2;
			}
			return 1;

		}
	}
}
