/*
 * Parses one ranking entry into a choice and a quantity, with -1 for either when its key is
 * absent.
 */
namespace TaldaRio.REST.Minigames
{
	public class MinigameRankingWrapper : SFSObjectWrapper<MinigameRankingWrapper>
	{
		public MinigameRankingWrapper (object obj) : base (obj) {}

		public int Choice { get; private set; }
		public long Quantity { get; private set; }

		override public void UpdateObject ()
		{
			base.UpdateObject ();
			Choice = GetInt ("choice", -1);
			Quantity = GetLong ("quantity", -1);
		}
	}
}
