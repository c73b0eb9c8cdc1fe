/*
 * Fills an end-of-tournament summary for one player: rank text, medal sprite, points won and
 * ranking points, then calls Layout on every assigned grid.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class BingoTournamentEndWidget : Node
{
	[SerializeField] tk2dTextMesh labelRank;
	[SerializeField] tk2dSprite spriteRank;
	[SerializeField] tk2dTextMesh labelScore;
	[SerializeField] tk2dTextMesh labelWeeklyPoints;
	[SerializeField] List<TaldaRio.GridLayout> grids;

	public void Init(BingoTournamentPlayer player)
	{
		labelRank.Map(l => l.text = string.Format("#{0}", player.Position));
		// Positions 1 and 2 get their own medals; any other value, including the -1 default, shows
		// Medal3.
		spriteRank.Map(s => s.SetSprite(player.Position == 2 ? "Medal2" : player.Position == 1 ? "Medal1" : "Medal3"));
		labelScore.Map(l => l.text = string.Format("{0}", player.PointsWon.ToStringLocale()));
		labelWeeklyPoints.Map(l => l.text = string.Format("{0}", player.PointsRanking.ToStringLocale()));

		if (grids != null) {
			for(int i = 0; i < grids.Count; ++i) {
				grids[i].Layout();
			}
		}
	}
}
