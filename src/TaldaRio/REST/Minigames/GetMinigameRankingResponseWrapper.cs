/*
 * Parses a ranking response into MinigameRankingWrapper entries. The list is created inside
 * UpdateObject, so Rankings is usable only after an update.
 */
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio.REST.Minigames
{
	public class GetMinigameRankingResponseWrapper : SFSObjectWrapper<GetMinigameRankingResponseWrapper>
	{
		public GetMinigameRankingResponseWrapper() : base(null) { }

		public GetMinigameRankingResponseWrapper(object obj) : base(obj) { }

		// Attributes

		List<MinigameRankingWrapper> rankings;
		public MinigameRankingWrapper[] Rankings { get { return rankings.ToArray (); } }

		// Methods

		override public void UpdateObject()
		{
			base.UpdateObject ();
			InitializeRanking ();
		}

		void InitializeRanking()
		{
			rankings = new List<MinigameRankingWrapper> ();
			// When "ranking" is missing, or is not an ArrayList, Rankings is an empty array
			// instead of throwing.
			ArrayList rankingArray = GetCollection( "ranking", new ArrayList() ) as ArrayList;
			if(rankingArray == null)
				return;
			
			foreach( object obj in rankingArray )
			{
				MinigameRankingWrapper rankingWrapper = new MinigameRankingWrapper( obj );
				rankings.Add( rankingWrapper );
			}
		}
	}
}
