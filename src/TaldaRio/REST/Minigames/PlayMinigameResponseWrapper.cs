/*
 * Parses the result of playing a minigame. Prize, spin, prize amount, prize amount type,
 * thermometer and thermometer prize are each guarded by a Has flag set from ContainsKey. The user
 * extract is always built. The prize list is rebuilt last, on every update, so Prizes is usable
 * only after UpdateObject has run.
 */
using System.Collections;
using System.Collections.Generic;

using TaldaRio.Extensions;

namespace TaldaRio.REST.Minigames
{
	public class PlayMinigameResponseWrapper : SFSObjectWrapper<PlayMinigameResponseWrapper>
	{
		public PlayMinigameResponseWrapper() : base(null) { }

		public PlayMinigameResponseWrapper(object obj) : base(obj) { }

		// Attributes
		public bool HasPrize { get; private set; }
		public BenefitWrapper Prize { get; private set; }
		public bool HasSpin { get; private set; }
		public SpinWrapper Spin { get; private set; }
		public bool HasPrizeAmount { get; private set; }
		public long PrizeAmount { get; private set; }
		public bool HasPrizeAmountType { get; private set; }
		public MinigameConfigWrapper.CurrencyType PrizeAmountType { get; private set; }
		public UserExtractWrapper Extract { get; private set; }
		public bool HasThermometer { get; private set; }
		public int Thermometer { get; private set; }
		/// <summary>
		/// Distinguishes an absent "thermometerPrize" from a present one. ThermometerPrize stays
		/// null or stale when this is false.
		/// </summary>
		public bool HasThermometerPrize { get; private set; }

		public BenefitWrapper ThermometerPrize { get; private set; }
		List<BenefitWrapper> prizes;
		public BenefitWrapper[] Prizes { get { return prizes.ToArray (); } }

		// Methods
		override public void UpdateObject()
		{
			base.UpdateObject();
			HasPrize = ContainsKey ("prize");
			if (HasPrize)
			{
				// Built only when the key exists, so Prize keeps its earlier value when HasPrize
				// is false.
				Prize = new BenefitWrapper (GetObject ("prize", null));
			}
			HasSpin = ContainsKey ("spin");
			if (HasSpin)
			{
				Spin = new SpinWrapper (GetObject ("spin", null));
			}
			HasPrizeAmount = ContainsKey ("prizeAmount");
			if (HasPrizeAmount)
			{
				PrizeAmount = GetLong ("prizeAmount", -1);
			}
			HasPrizeAmountType = ContainsKey ("prizeAmountType");
			if (HasPrizeAmountType)
			{
				// Falls back to COINS if the present value cannot be read as a CurrencyType.
				PrizeAmountType = GetEnum<MinigameConfigWrapper.CurrencyType>("prizeAmountType", MinigameConfigWrapper.CurrencyType.COINS);
			}
			// Built even when "extract" is missing, in which case it wraps null.
			Extract = new UserExtractWrapper(GetObject("extract", null));
			HasThermometer = ContainsKey ("thermometer");
			if (HasThermometer)
			{
				Thermometer = GetInt ("thermometer", -1);
			}
			HasThermometerPrize = ContainsKey ("thermometerPrize");
			if (HasThermometerPrize)
			{
				ThermometerPrize = new BenefitWrapper (GetObject ("thermometerPrize", null));
			}
			InitializePrizes ();
		}

		void InitializePrizes()
		{
			prizes = new List<BenefitWrapper>();
			// A missing or non-array "prizes" leaves an empty list, never null.
			ArrayList availablePrizesArray = GetCollection("prizes", new ArrayList()) as ArrayList;
			if (availablePrizesArray == null)
				return;
			foreach (object current in availablePrizesArray)
			{
				BenefitWrapper item = new BenefitWrapper(current);
				prizes.Add(item);
			}
		}
	}
}
