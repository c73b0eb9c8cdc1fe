/*
 * Collects one game's prizes for a player in two stores: gameplay prizes keyed by winner type, at
 * most one per type, and a flat list of achievement prizes. Totals are computed on demand by
 * filtering both stores with an origin selector and a type selector, where ALL matches every value
 * except NONE and a NONE prize is never counted. Gameplay prizes join a total only when the origin
 * selector picks GAMEPLAY, while achievements are filtered one by one by their own origin.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bingo
{
    public class BingoPrizesSummary
    {
        /// <summary>
        /// Keyed by winner type, so adding a second prize for the same type replaces the first.
        /// </summary>
        private Dictionary<BingoWinners.Type, BingoPrize> gameplayPrizesWon;
        private List<BingoPrize> achievementsWon;

        public BingoPrizesSummary()
        {
            gameplayPrizesWon = new Dictionary<BingoWinners.Type, BingoPrize>();
            achievementsWon = new List<BingoPrize>();
        }

        public bool WonJackpot { get; set; }

        /// <summary>
        /// Only GAMEPLAY-origin prizes are stored; any other origin is logged as an error and
        /// dropped, leaving the summary unchanged.
        /// </summary>
        public void AddGameplayPrizeWon(BingoWinners.Type type, BingoPrize prize)
        {
            if (prize.Origin == BingoPrizeOrigin.GAMEPLAY)
            {
                gameplayPrizesWon[type] = prize;
            }
            else
            {
                Debug.LogErrorFormat("Tried to assign a non-gameplay prize.");
            }
        }

        /// <summary>
        /// Returns the shared NONE instance when nothing was stored for the type, so callers can
        /// test the result by reference against BingoPrize.NONE.
        /// </summary>
        public BingoPrize GetGameplayPrizeWon(BingoWinners.Type type)
        {
            if (gameplayPrizesWon.ContainsKey(type))
            {
                return gameplayPrizesWon[type];
            }

            return BingoPrize.NONE;
        }

        public void AddAchievementWon(BingoPrize prize)
        {
            achievementsWon.Add(prize);
        }

        /// <summary>
        /// Only gameplay prizes are checked, and only a positive amount counts; achievements never
        /// make this true.
        /// </summary>
        public bool WonAnyPrize()
        {
            foreach (var entry in gameplayPrizesWon)
            {
                if (entry.Value.Amount > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public long GetTotalCoinsWon()
        {
            return GetTotalAmount(BingoPrizeOrigin.ALL, BingoPrizeType.COINS);
        }

        public long GetTotalCardsWon()
        {
            return GetTotalAmount(BingoPrizeOrigin.ALL, BingoPrizeType.CARDS);
        }

        public long GetTotalPointsWon()
        {
            return GetTotalAmount(BingoPrizeOrigin.ALL, BingoPrizeType.POINTS);
        }

        /// <summary>
        /// Counts stored entries whatever their amount, so a Line prize stored with 0 coins makes
        /// this true while WonAnyPrize stays false.
        /// </summary>
        public bool HasWonAnyGameplayPrize()
        {
            return gameplayPrizesWon.Count > 0;
        }

        public long GetTotalAmount(BingoPrizeOrigin originSelector, BingoPrizeType typeSelector)
        {
            var amount = 0L;

            if (IsOriginSelected(BingoPrizeOrigin.GAMEPLAY, originSelector))
            {
                amount += GetTotalGameplayAmount(typeSelector);
            }

            // Achievements are always scanned and their own origin decides inclusion, so a
            // GAMEPLAY selector also picks up any achievement stored with GAMEPLAY origin.
            amount += GetTotalAchivementsAmount(originSelector, typeSelector);

            return amount;
        }

        private long GetTotalGameplayAmount(BingoPrizeType typeSelector)
        {
            var amount = 0L;

            foreach (var entry in gameplayPrizesWon)
            {
                if (IsTypeSelected(entry.Value.Type, typeSelector))
                {
                    amount += entry.Value.Amount;
                }
            }

            return amount;
        }

        private long GetTotalAchivementsAmount(BingoPrizeOrigin originSelector, BingoPrizeType typeSelector)
        {
            var amount = 0L;

            foreach (var prize in achievementsWon) {
                if (IsOriginSelected(prize.Origin, originSelector) && IsTypeSelected(prize.Type, typeSelector))
                {
                    amount += prize.Amount;
                }
            }

            return amount;
        }

        private bool IsOriginSelected(BingoPrizeOrigin origin, BingoPrizeOrigin selector)
        {
            if (origin == BingoPrizeOrigin.NONE)
            {
                return false; // A prize can never have NONE origin.
            }

            if (selector == BingoPrizeOrigin.ALL)
            {
                return true; // ALL selects every origin except NONE.
            }

            return origin == selector; // If the selector isn't ALL, the origin must equal it.
        }

        private bool IsTypeSelected(BingoPrizeType type, BingoPrizeType selector)
        {
            if (type == BingoPrizeType.NONE) 
            {
                return false; // A prize can never have NONE type.
            }

            if (selector == BingoPrizeType.ALL) 
            {
                return true; // ALL selects every type except NONE.
            }

            return type == selector; // If the selector isn't ALL, the type must equal it.
        }

        /// <summary>
        /// Keys come back in the dictionary's enumeration order, one per stored winner type.
        /// </summary>
        public BingoWinners.Type[] GetGameplayPrizesTypesWon()
        {
            var prizes = new List<BingoWinners.Type>();

            foreach (var entry in gameplayPrizesWon)
            {
                prizes.Add(entry.Key);
            }

            return prizes.ToArray();
        }

        public BingoPrize[] GetGameplayPrizesWon()
        {
            var prizes = new List<BingoPrize>();

            foreach (var entry in gameplayPrizesWon)
            {
                prizes.Add(entry.Value);
            }

            return prizes.ToArray();
        }

        /// <summary>
        /// Counts achievements only, by origin, whatever their type or amount; ALL counts every
        /// achievement whose origin isn't NONE.
        /// </summary>
        public int GetAchievementCount(BingoPrizeOrigin originSelector)
        {
            var count = 0;

            foreach (var achievement in achievementsWon)
            {
                if (IsOriginSelected(achievement.Origin, originSelector))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
