/*
 * Shows a top player's nickname, localised points won and avatar image, built at 0.35 scale and
 * one sorting order below the avatar object.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class BingoTournamentTopWidget : Node
{
	[SerializeField] private Avatar userAvatar;
	[SerializeField] private tk2dTextMesh labelUserName;
	[SerializeField] private tk2dTextMesh labelScore;

	public void Init(BingoTournamentPlayer player)
	{
		labelUserName.text = player.Nickname;
		labelScore.text = player.PointsWon.ToStringLocale();
		userAvatar.InitImage(
			player.Id, 0.35f, 0.35f, 
			0f, Vector2.zero, 
			"Top",
			userAvatar.gameObject.GetSortingOrder() - 1
		);
	}
}
