/*
 * Wraps a room-level power-up definition, reading each setting live from the data. OrderPowerUp is
 * not read from the data: it is 0 until SetOrderPowerUp is called, and Bingo75PlayerStatus copies
 * it onto player power-ups with the same uid to sort them.
 */
using Sfs2X.Entities.Data;

namespace TaldaRio.Bingo
{
	public class Bingo75PowerUp : SFSObjectWrapper<Bingo75PowerUp>
	{
		public Bingo75PowerUp(object obj) : base(obj)
		{
			OrderPowerUp = 0;
		}

		public string Uid
		{
			get { return GetString("uid", string.Empty); }
		}

		public string Category
		{
			get { return GetString("category", string.Empty); }
		}

		public string RunWhen
		{
			get { return GetString("runWhen", string.Empty); }
		}

		public string[] UseWhen
		{
			get { return GetStringArray("useWhen", new string[] { }); }
		}

		public string Scope
		{
			get { return GetString("scope", string.Empty); }
		}

		public bool StorePowerUp
		{
			get { return GetBool("storePowerUp", false); }
		}

		public int AmountOfEvents
		{
			get { return GetInt("amountOfEvents", 0); }
		}

		public bool EventsFiredByPowerUpSlots
		{
			get { return GetBool("eventsFiredByPowerUpSlots", false); }
		}

		public int OrderPowerUp { get; private set; }


		public override void UpdateObject()
		{
			base.UpdateObject();
		}

		public void SetOrderPowerUp(int order)
		{
			OrderPowerUp = order;
		}
	}
}
