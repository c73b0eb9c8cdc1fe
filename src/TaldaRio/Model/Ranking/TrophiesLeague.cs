/*
 * Wraps one trophy league read from keyed data, with defaults for its league number, trophy bounds
 * and end time. Each UpdateObject rebuilds BenefitsByPos as a list of benefits ordered by numeric
 * position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.REST.Minigames;

namespace TaldaRio.Model.Ranking
{

	public class TrophiesLeague : SFSObjectWrapper<TrophiesLeague>
	{
		public List<BenefitWrapper> BenefitsByPos;

		public TrophiesLeague(object obj) : base(obj) { }

		public short League => (short)GetInt("league", -1);

		public int MinTrophies => GetInt("minTrophies", 0);

		public int MaxTrophies => GetInt("maxTrophies", 0);

		public long EndOfLeague => GetLong("endOfLeague", 0);

		public override void UpdateObject()
		{
			base.UpdateObject();
			this.BenefitsByPos = CollectBenefits();
		}

		List<BenefitWrapper> CollectBenefits()
		{
			Hashtable benefitsByPosHash = GetHash("benefitsByPos", new Hashtable());

			var keys = new List<int>();

			foreach (var key in benefitsByPosHash.Keys) {
				keys.Add(int.Parse(key.ToString()));
			}
			// Sorting the parsed ints orders positions by number, so keys "1", "10", "2" give 1,
			// 2, 10 and index 0 is the lowest position. A key that is not a number makes int.Parse
			// throw.
			keys.Sort();

			List<BenefitWrapper> benefits = new List<BenefitWrapper>();
			foreach(var key in keys)
				benefits.Add(SFSObjectWrapper<BenefitWrapper>.CreateOrNull(benefitsByPosHash.GetHash(key.ToString(), new Hashtable())));

			return benefits;
		}

	}


}
