/*
 * Wraps one level range with its title, description, minimum and maximum level, and reward
 * multipliers. The fixed multipliers are getters that read the wrapped data on each access. The
 * special-game multiplier uses a key that depends on the current game id, so it is computed once
 * in UpdateObject and then stored.
 */
using Sfs2X.Entities.Data;

namespace TaldaRio
{
    public class RangeInfo : SFSObjectWrapper<RangeInfo>
    {
        public string Title { get { return GetString("title", string.Empty); } }
        public string Description { get { return GetString("description", string.Empty); } }
        /// <summary>
        /// Each multiplier defaults to 1, a neutral factor when the key is absent.
        /// </summary>
        public double CurrencyPackMult { get { return GetDouble("multiplier.currencyPack", 1); } }
        public double DailyBonusMult { get { return GetDouble("multiplier.dailyBonus", 1); } }
        public double FastPromoMult { get { return GetDouble("multiplier.fastPromo", 1); } }
        public double FreeCoinsMult { get { return GetDouble("multiplier.freeCoins", 1); } }
        public double SpecialGameMult { get; private set; }
        /// <summary>
        /// Both level bounds default to 0 when absent.
        /// </summary>
        public int MinLvl { get { return GetInt("min", 0); } }
        public int MaxLvl { get { return GetInt("max", 0); } }

        public RangeInfo(object obj) : base(obj)
        {
        }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // The key starts with the running game's id; for example, id 7 gives
            // "7.multiplier.special". It defaults to 1, and is not recomputed if the game id
            // changes later.
            SpecialGameMult = GetDouble(string.Format("{0}.multiplier.special", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdVideoGame), 1);
        }
    }
}
