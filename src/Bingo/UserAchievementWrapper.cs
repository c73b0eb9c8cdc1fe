/*
 * Parses one achievement prize from a wrapped object and exposes its kind, currency and amount or,
 * for lucky-ball prizes, a list of benefits. UpdateObject is the entry point: it reads the prize
 * type first and then fills only the fields that type uses. A lucky-ball prize therefore leaves
 * CurrencyType and Amount untouched, while other prizes leave the benefits collection as it was.
 * String values are matched ignoring case, and unrecognised values fall back to defaults rather
 * than failing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;

namespace Bingo
{
    public class UserAchievementWrapper : SFSObjectWrapper<UserAchievementWrapper>
    {
        #region Constants

        private const string CURRENCY_AMOUNT_KEY = "currencyAmount";

        private const string PRIZE_TYPE_KEY = "type";
        private const string PRIZE_TYPE_VALUE_CHEST = "chest";
        private const string PRIZE_TYPE_VALUE_BUY_CARD = "buy_card";
        private const string PRIZE_TYPE_VALUE_LUCKY_BALL = "lucky_ball";

        private const string CURRENCY_TYPE_KEY = "currencyType";
        private const string CURRENCY_TYPE_VALUE_POINTS = "points";
        private const string CURRENCY_TYPE_VALUE_COINS = "coins";

        private const string BENEFITS_KEY = "benefits";

        #endregion

        #region Members

        /// <summary>
        /// Null until a lucky-ball update runs; GetBenefits turns that null into an empty array.
        /// </summary>
        private ICollection<Benefit> benefits;

        #endregion

        #region Constructor

        public UserAchievementWrapper(object obj)
            : base(obj)
        {

        }

        #endregion

        #region Properties

        public CurrencyType CurrencyType { get; private set; }

        public long Amount { get; private set; }

        public PrizeType PrizeType { get; private set; }

        #endregion

        #region Update State

        public override void UpdateObject()
        {
            base.UpdateObject();

            PrizeType = GetPrizeType();

            if (PrizeType == PrizeType.LUCKY_BALL)
            {
                UpdateLuckyBall();
            }
            else
            {
                UpdateNormalPrize();
            }
        }

        private void UpdateLuckyBall()
        {
            // A fresh list on each lucky-ball update discards benefits from earlier updates
            // instead of appending to them.
            benefits = new List<Benefit>();
            PopulateBenefitsCollection();
        }

        private void PopulateBenefitsCollection()
        {
            var swoBenefitsCollection = GetCollection(BENEFITS_KEY);

            // A missing benefits collection leaves the new list empty rather than null.
            if (swoBenefitsCollection == null)
            {
                return;
            }

            foreach (var benefitsItem in swoBenefitsCollection)
            {
                benefits.Add(new Benefit(benefitsItem));
            }
        }

        private void UpdateNormalPrize()
        {
            CurrencyType = GetCurrencyType();
            Amount = GetPrizeAmount();
        }

        private CurrencyType GetCurrencyType()
        {
            return StringToCurrencyType(GetString(CURRENCY_TYPE_KEY));
        }

        /// <summary>
        /// Only "coins" yields Coins. "points", an empty or missing value and any unknown string
        /// all map to Exp: "COINS" gives Coins, "gems" gives Exp.
        /// </summary>
        private CurrencyType StringToCurrencyType(string type)
        {
            if (!type.IsValid())
            {
                return CurrencyType.Exp;
            }

            if (type.EqualsIgnoreCase(CURRENCY_TYPE_VALUE_POINTS))
            {
                return CurrencyType.Exp;
            }

            if (type.EqualsIgnoreCase(CURRENCY_TYPE_VALUE_COINS))
            {
                return CurrencyType.Coins;
            }

            return CurrencyType.Exp;
        }
        private PrizeType GetPrizeType()
        {
            return StringToPrizeType(GetString(PRIZE_TYPE_KEY));
        }

        /// <summary>
        /// Empty or unrecognised type strings give UNKNOWN, which UpdateObject handles like a
        /// normal prize by reading currency type and amount.
        /// </summary>
        private PrizeType StringToPrizeType(string type)
        {
            if (!type.IsValid())
            {
                return PrizeType.UNKNOWN;
            }

            if (type.EqualsIgnoreCase(PRIZE_TYPE_VALUE_CHEST))
            {
                return PrizeType.CHEST;
            }

            if (type.EqualsIgnoreCase(PRIZE_TYPE_VALUE_BUY_CARD))
            {
                return PrizeType.BUY_CARD;
            }

            if (type.EqualsIgnoreCase(PRIZE_TYPE_VALUE_LUCKY_BALL))
            {
                return PrizeType.LUCKY_BALL;
            }

            return PrizeType.UNKNOWN;
        }

        private long GetPrizeAmount()
        {
            return GetLong(CURRENCY_AMOUNT_KEY);
        }

        /// <summary>
        /// ToArray builds a new array on every call, so callers can change it without touching the
        /// stored list.
        /// </summary>
        public Benefit[] GetBenefits()
        {
            if (benefits == null)
            {
                return new Benefit[0];
            }

            return benefits.ToArray();
        }
        #endregion
    }
}
