/*
 * Shows one live ranking row and animates score changes between successive Init calls on the same
 * widget. cachedPoints holds the score from the previous call, and PlayerId tells whether the row
 * now belongs to someone else.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class BingoTournamentRankingWidget : Node
{
	[HideInInspector]
	public long PlayerId;
	[SerializeField] private tk2dTextMesh labelPosition;
	[SerializeField] private Avatar userAvatar;
	[SerializeField] private tk2dTextMesh labelUserName;
	[SerializeField] private LabelAnimatedNumber labelAnimated;
	[SerializeField] private tk2dTextMesh labelScoreAdded;
	[SerializeField] private Animator animator;
	
	private long cachedPoints = 0;
	
	public void Init(BingoTournamentPlayer player)
	{
		// A different player resets the cache and the counter to 0, so a full score of 300 appears
		// as "+300".
		if (this.PlayerId != player.Id) {
			this.cachedPoints = 0;
			this.labelAnimated.ForceValue(0);
		}
		
		this.PlayerId = player.Id;
		this.labelPosition.text = string.Format("#{0}", player.Position);
		this.labelUserName.text = player.Nickname;
		
		// A lower score snaps the counter to 0 before it animates to the new value.
		if (player.PointsWon < this.cachedPoints)
		{
			this.labelAnimated.ForceValue(0);
		}
		
		// A rise from 100 to 150 shows "+50" and fires the Show trigger.
		if (player.PointsWon > this.cachedPoints)
		{
			long cachedValue = player.PointsWon - this.cachedPoints;
			if (cachedValue > 0)
			{
				this.labelScoreAdded.text = string.Format("+{0}", cachedValue);
				this.animator.SetTrigger("Show");
			}
		}
		
		
		this.labelAnimated.SetNextValue(player.PointsWon);
		this.cachedPoints = player.PointsWon;
		
		// Draws the avatar one sorting order below its own object.
		this.userAvatar.InitImage(
			player.Id, 0.35f, 0.35f, 
			0f, Vector2.zero, 
			"Top",
			userAvatar.gameObject.GetSortingOrder() - 1
		);
	}
}
