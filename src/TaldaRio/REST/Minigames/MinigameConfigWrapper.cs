/*
 * Reads a minigame's bet, currency, thermometer and paytable settings. For each optional key, a
 * Has flag is set from ContainsKey and the value is read only when the key exists. Otherwise the
 * value keeps its default or previous state, so callers must check the flag before using it.
 * Paytable rows are scaled by the prize divisor when the paytable is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;

namespace TaldaRio.REST.Minigames
{
	public class MinigameConfigWrapper : SFSObjectWrapper<MinigameConfigWrapper>
	{
		/// <summary>
		/// FIXED starts at 1, so VARIABLE is 2. A missing "betType" falls back to FIXED.
		/// </summary>
		public enum BetType
		{
			FIXED = 1,
			VARIABLE
		}

		public enum CurrencyType
		{
			COINS,
			CREDITS
		}

		/// <summary>
		/// Stays null unless "bets" is present, so Bets is usable only when HasBets is true.
		/// </summary>
		List<float> bets;
		/// <summary>
		/// Null unless "availableBets" is present and is an array. The AvailableBets getter reads
		/// through it directly.
		/// </summary>
		AvailableBetsWrapper availableBets;
		public PaytableDataWrapper PaytableData;
		/// <summary>
		/// Set only while reading the paytable. It stays 0 when there is no "payTableData" key.
		/// </summary>
		public int PrizeDivisor;

		public MinigameConfigWrapper(object obj) : base(obj) { }

		// Attributes
		public bool HasMinBet { get; private set; }
		public long MinBet { get; private set; }

		public bool HasMaxBet { get; private set; }
		public long MaxBet { get; private set; }

		public bool HasBets { get; private set; }
		public float[] Bets { get { return bets.ToArray (); } }

		public bool HasBet { get; private set; }
		public float Bet { get; private set; }

		public CurrencyType CurrencyTypeBet { get; private set; }

		public bool HasLimitThermometer { get; private set; }
		public int LimitThermometer { get; private set; }

		public bool HasTimeThermometer { get; private set; }
		public long TimeThermometer { get; private set; }

		public BetType TypeOfBet { get; private set; }

		public bool HasPaytable { get; private set; }

		public bool HasAvailableBets { get; private set; }
		public AvailableBetWrapper[] AvailableBets { get { return availableBets.AvailableBets; } }

		// Methods

		override public void UpdateObject ()
		{
			base.UpdateObject ();

			HasMinBet = ContainsKey ("minBet");
			if (HasMinBet)
			{
				MinBet = GetLong ("minBet", -1);
			}

			HasMaxBet = ContainsKey ("maxBet");
			if (HasMaxBet)
			{
				MaxBet = GetLong ("maxBet", -1);
			}

			HasBets = ContainsKey ("bets");
			if (HasBets)
			{
				InitializeBets ();
			}

			HasBet = ContainsKey ("bet");
			if (HasBet)
			{
				// The value is read as a long and stored in a float property.
				Bet = GetLong ("bet", -1);
			}

			// Falls back to COINS when "currencyTypeBet" is missing.
			CurrencyTypeBet = GetEnum<CurrencyType>("currencyTypeBet", CurrencyType.COINS);

			HasLimitThermometer = ContainsKey ("limitThermometer");
			if (HasLimitThermometer)
			{
				LimitThermometer = GetInt ("limitThermometer", -1);
			}

			HasTimeThermometer = ContainsKey ("timeThermometer");
			if (HasTimeThermometer)
			{
				TimeThermometer = GetLong ("timeThermometer", -1);
			}

			TypeOfBet = GetEnum<BetType> ("betType", BetType.FIXED);

			HasAvailableBets = ContainsKey ("availableBets");
			if (HasAvailableBets)
			{
				InitializeAvailableBets ();
			}

			HasPaytable = ContainsKey ("payTableData");
			if (HasPaytable)
			{
				InitializePaytableData ();
			}
		}

		void InitializeBets()
		{
			bets = new List<float> ();
			ArrayList betArray = GetCollection ("bets", new ArrayList ()) as ArrayList;
			if (betArray == null)
				return;

			// An element that fails to convert is logged and skipped, so Bets can be shorter than
			// the source array. For example, [1, "x", 2.5] gives {1, 2.5}.
			foreach (object obj in betArray)
			{
				try
				{
					var bet = Convert.ToSingle (obj);
					bets.Add (bet);

				}
				catch (Exception e)
				{
					PSLog.F (CommonLogCategories.Minigames,true,e).Invoke (PSLog.Format ("Expecting float value in 'bets' key, found: {0}", obj.GetType()));
				}

			}
		}

		void InitializeAvailableBets()
		{
			// This local shadows the field, which is why the assignment below uses this.
			var availableBets = GetCollection ("availableBets", new ArrayList()) as ArrayList;
			if (availableBets == null)
			{
				PSLog.W (CommonLogCategories.Minigames,true).Invoke (PSLog.Format ("Expecting array in 'availableBets'"));
				return;
			}
			this.availableBets = new AvailableBetsWrapper (availableBets);
		}

		void InitializePaytableData()
		{
			// PrizeDivisor defaults to 1 and is read before the array check, so it is set even
			// when "payTableData" is not an array.
			PrizeDivisor = GetInt ("prizeDivisor", 1);
			var availablePaytableData = GetCollection ("payTableData", new ArrayList()) as ArrayList;
			if (availablePaytableData == null)
			{
				PSLog.W (CommonLogCategories.Minigames,true).Invoke (PSLog.Format ("Expecting array in 'payTableData'"));
				return;
			}
			PaytableData = new PaytableDataWrapper (availablePaytableData, PrizeDivisor);

		}
	}
}
