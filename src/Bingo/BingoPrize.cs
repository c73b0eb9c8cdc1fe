/*
 * Immutable prize record giving where a prize came from, what kind it is and how much, with NONE
 * as one shared empty instance that callers compare by reference.
 */
using UnityEngine;

namespace Bingo
{
    public class BingoPrize
    {
        public static readonly BingoPrize NONE = new BingoPrize(BingoPrizeOrigin.NONE, BingoPrizeType.NONE, 0);

        public readonly BingoPrizeOrigin Origin;
        public readonly BingoPrizeType Type;
        public readonly long Amount;

        public BingoPrize(BingoPrizeOrigin origin, BingoPrizeType type, long amount)
        {
            Origin = origin;
            Type = type;
            Amount = amount;
        }
    }
}
