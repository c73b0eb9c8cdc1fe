/*
 * Wraps one power-up a player owns, reading its fields live from the data. AlternativeUid starts
 * as the raw uid but can be replaced later, while Uid always reflects the data. OrderPowerUp is
 * not in the data; it starts at 0 and is copied from the room definition so player power-ups can
 * be sorted.
 */
using Sfs2X.Entities.Data;

namespace TaldaRio.Bingo
{
	public class Bingo75PlayerPowerUp : SFSObjectWrapper<Bingo75PlayerPowerUp>
	{
		public Bingo75PlayerPowerUp(object obj) : base(obj)
		{
			// Taken once at construction, so later changes to the wrapped uid don't reach
			// AlternativeUid.
			AlternativeUid = GetString("uid", string.Empty);
		}

		public string Uid
		{
			get { return GetString("uid", string.Empty); }
		}

		public int Amount
		{
			get { return GetInt("amount", 0); }
		}

		public bool Active
		{
			get { return GetBool("active", false); }
		}

		public string CurrencyType
		{
			get { return GetString("currencyType", string.Empty); }
		}

		public long CurrencyAmount
		{
			get { return GetLong("currencyAmount", 0); }
		}

		public string CreatedByPowerUp
		{
			get { return GetString("createdByPowerUp", string.Empty); }
		}

		public long PrizeCurrencyAmount
		{
			get { return GetLong("prizeCurrencyAmount", 0); }
		}

		public string PrizeCurrencyType
		{
			get { return GetString("prizeCurrencyType", string.Empty); }
		}

		public int OrderPowerUp { get; private set; }

		public string AlternativeUid { get; private set; }


		public void SetOrderPowerUp(int order)
		{
			OrderPowerUp = order;
		}

		public void UpdateAlternativeUid(string uid)
		{
			AlternativeUid = uid;
		}
	}
}
