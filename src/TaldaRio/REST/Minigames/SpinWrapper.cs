/*
 * Parses a spin into bet, prize and result symbols, with 0 and an empty array as fallbacks for
 * missing keys.
 */
namespace TaldaRio.REST.Minigames
{
	public class SpinWrapper : SFSObjectWrapper<SpinWrapper> {

		public SpinWrapper(object obj) : base(obj) { }

		public long Bet { get; private set; }
		public long Prize { get; private set; }
		public int[] SpinResult { get; private set; }


		override public void UpdateObject ()
		{
			base.UpdateObject ();
			Bet = GetLong ("bet", 0);
			Prize = GetLong ("prize", 0);
			SpinResult = GetIntArray ("spinResult", new int[0]);
		}
	}
}
