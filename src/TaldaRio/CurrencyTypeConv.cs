/*
 * Converts currency types to and from the integer codes they use, with ToInt and FromInt as exact
 * inverses for the ten listed types. No type maps to 6, and Points uses 254. An unknown type gives
 * -1 and an unknown code gives null, so callers can tell the failure apart from a real code.
 */
namespace TaldaRio
{
    public static class CurrencyTypeConv
    {
        public static int ToInt(CurrencyType type)
        {
            switch (type)
            {
                case CurrencyType.Coins:        return 0;
                case CurrencyType.Credits:      return 1;
                case CurrencyType.Exp:          return 2;
                case CurrencyType.ItemPack:     return 3;
                case CurrencyType.Subscription: return 4;
                case CurrencyType.PowerUps:     return 5;
                case CurrencyType.Lives:        return 7;
                case CurrencyType.MaxLives:     return 8;
                case CurrencyType.Points:       return 254;
                case CurrencyType.Items:        return 9;

                default:
                    return -1;
            }
        }

        public static CurrencyType? FromInt(int c)
        {
            switch (c)
            {
                case 0:     return CurrencyType.Coins;
                case 1:     return CurrencyType.Credits;
                case 2:     return CurrencyType.Exp;
                case 3:     return CurrencyType.ItemPack;
                case 4:     return CurrencyType.Subscription;
                case 5:     return CurrencyType.PowerUps;
                case 7:     return CurrencyType.Lives;
                case 8:     return CurrencyType.MaxLives;
                case 254:   return CurrencyType.Points;
                case 9:     return CurrencyType.Items;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Any currency other than Coins maps to Coins, and Coins maps to Credits, so applying it
        /// twice only gives back the input for Coins or Credits.
        /// </summary>
        public static CurrencyType Inverse(this CurrencyType c)
        {
            return c != CurrencyType.Coins ? CurrencyType.Coins : CurrencyType.Credits;
        }
    }
}
