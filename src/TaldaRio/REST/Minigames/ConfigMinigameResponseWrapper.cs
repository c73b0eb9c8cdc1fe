/*
 * Parses the config returned for a ticketed minigame. UpdateObject runs the base update first,
 * then builds the nested config, the type, the prize list, the optional thermometer, the user
 * extract and the ranking list. The prize and ranking lists are created only inside UpdateObject,
 * so Prizes and MinigameRanking are usable only after it has run.
 */
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio.REST.Minigames
{
	public class ConfigMinigameResponseWrapper : SFSObjectWrapper<ConfigMinigameResponseWrapper>
	{
		/// <summary>
		/// This enum has no BINGO or CHEST, so its numbers differ from
		/// MinigameWrapper.MinigameType. For example, EXTRA_BONUS is 3 here but 4 there, and WHEEL
		/// is 4 here but 6 there.
		/// </summary>
		public enum MinigameType
		{
			UNSUPPORTED = -1,
			CUBE,
			SHOOT,
			SLOTS,
			EXTRA_BONUS,
			WHEEL
		}

		/// <summary>
		/// A parameterless constructor is needed for the new() constraint in ResponseHandler, which
		/// creates an empty instance and then refreshes it.
		/// </summary>
		public ConfigMinigameResponseWrapper() : base(null) { }

		public ConfigMinigameResponseWrapper(object obj) : base(obj) { }

		// Attributes
		public MinigameConfigWrapper Config { get; private set; }
		List<BenefitWrapper> prizes;
		public MinigameType Type { get; private set; }
		public string Uid => GetString ("miniGameUid", string.Empty);

		/// <summary>
		/// Each access copies the list into a new array, so changing the array leaves the wrapper
		/// as it was.
		/// </summary>
		public BenefitWrapper[] Prizes { get { return prizes.ToArray (); } }
		public bool HasThermometer { get; private set; }
		public int Thermometer { get; private set; }
		public UserExtractWrapper Extract { get; private set; }

		List<MinigameRankingWrapper> ranking;
		public MinigameRankingWrapper[] MinigameRanking { get { return ranking.ToArray (); } }

		// Methods
		
		override public void UpdateObject()
		{
			base.UpdateObject();

			// The config wrapper is always built, even when "minigameconfig" is absent, in which
			// case it wraps null.
			Config = new MinigameConfigWrapper(GetObject("minigameconfig", null));

			// This response uses the key "miniGameType", not the "type" key that the list entries
			// use.
			string type = GetString ("miniGameType", string.Empty);
			switch (type) {
				case "CUBE":
					Type = MinigameType.CUBE;
					break;
				case "SHOOT":
					Type = MinigameType.SHOOT;
					break;
				case "SLOTS":
					Type = MinigameType.SLOTS;
					break;
				case "EXTRA_BONUS":
					Type = MinigameType.EXTRA_BONUS;
					break;
				case "WHEEL":
					Type = MinigameType.WHEEL;
					break;
				default:
					Type = MinigameType.UNSUPPORTED;
					break;
			}

			InitializePrizes();
			// When "thermometer" is absent, Thermometer keeps its previous value, so read
			// HasThermometer first.
			HasThermometer = ContainsKey ("thermometer");
			if (HasThermometer)
			{
				Thermometer = GetInt ("thermometer", -1);
			}
			Extract = new UserExtractWrapper(GetObject("extract", null));
			InitializeRanking ();
		}

		void InitializePrizes()
		{
			prizes = new List<BenefitWrapper> ();
			// The "as" cast yields null when the value is not an ArrayList. The list then stays
			// empty rather than null.
			ArrayList prizesArray = GetCollection( "prizes", new ArrayList() ) as ArrayList;
			if(prizesArray == null)
				return;
			
			foreach( object obj in prizesArray )
			{
				BenefitWrapper benefitWrapper = new BenefitWrapper( obj );
				prizes.Add( benefitWrapper );
			}
		}

		/// <summary>
		/// Same pattern as InitializePrizes. Each update replaces the ranking list instead of
		/// adding to it.
		/// </summary>
		void InitializeRanking()
		{
			ranking = new List<MinigameRankingWrapper> ();
			ArrayList rankingArray = GetCollection( "ranking", new ArrayList() ) as ArrayList;
			if(rankingArray == null)
				return;
			
			foreach( object obj in rankingArray )
			{
				MinigameRankingWrapper rankingWrapper = new MinigameRankingWrapper( obj );
				ranking.Add( rankingWrapper );
			}
		}
	}
}
