/*
 * Renders one prize-table row: an alternating background, the rank as a medal or as text, and the
 * prize amount scaled by where the tier starts.
 */
using System;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Object = System.Object;

public class BingoTournamentPrizeWidget : Node
{
	[SerializeField] private tk2dTextMesh labelRank;
	[SerializeField] private tk2dTextMesh labelPrize;
	[SerializeField] private tk2dSprite rankSprite;
	[SerializeField] private tk2dSprite backgroundSprite;

	public Color Color1;
	public Color Color2;

	public void Init(BingoTournamentPrize prize, int widgetPos)
	{
		backgroundSprite.color = (widgetPos % 2 == 0 ? Color1 : Color2);
		
		// A single position up to 3 shows MedalN instead of text, so 2 gives Medal2. Position 5
		// shows "#5", and a band from 4 to 10 reads "#4 - #10".
		if (prize.MinPosition == prize.MaxPosition) {
			if (prize.MinPosition <= 3) {
				labelRank.SetActive(false);
				rankSprite.SetActive(true);
				rankSprite.SetSprite(string.Format("Medal{0}", prize.MinPosition));
			} else {
				labelRank.SetActive(true);
				rankSprite.SetActive(false);
				labelRank.text = string.Format("#{0}", prize.MinPosition);
			}
		} else {
			labelRank.text = string.Format("#{0} - #{1}", prize.MinPosition, prize.MaxPosition);
		}
		labelPrize.text = prize.Prize.ToStringLocale();
		// Scale follows MinPosition: 1 gives 0.9, 2 gives 0.7 and anything else gives 0.55.
		labelPrize.scale = prize.MinPosition == 1 ? new Vector3(0.9f, 0.9f, 0.9f) : (prize.MinPosition == 2 ? new Vector3(0.7f, 0.7f, 0.7f) : new Vector3(0.55f, 0.55f, 0.55f));
	}
}
