/*
 * Wraps one page of leagues: each UpdateObject rebuilds Values from the "values" array, and
 * EndOfLeagues is -1 when the key is absent.
 */
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio.Model.Ranking
{
	public class TrophiesLeaguePagination : SFSObjectWrapper<TrophiesLeaguePagination>
	{
		public List<TrophiesLeague> Values;
		public TrophiesLeaguePagination(object obj) : base(obj) { }

		public long EndOfLeagues => GetLong("endOfLeagues", -1);


		public override void UpdateObject()
		{
			base.UpdateObject();
			this.Values = SFSObjectWrapper<TrophiesLeague>.CreateFromArray(GetCollection("values", new ArrayList()));
		}

	}
}
