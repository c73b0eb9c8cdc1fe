/*
 * Turns the server's per-prize winner lists and the player's achievement data into a
 * BingoPrizesSummary for one local user, then answers questions about it. The constructor takes
 * the room mode from the first winner entry, adds a gameplay prize for each winner entry that
 * lists the local user, then adds achievements, splitting each lucky-ball achievement into one
 * prize per benefit. Every query afterwards is a thin call into the summary with a fixed origin
 * and type selector.
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace Bingo
{
    public class BingoUserGameAchievements
    {
        public readonly BingoGameClient.BingoGameMode Mode;
        public readonly BingoPrizesSummary PrizesWon;
        public readonly long LocalUserId;

        public BingoUserGameAchievements(long localUserId, List<BingoWinners> winners, UserAchievementsWrapper achievements)
        {
            // Must be set before GetPrizesSummary runs, because AddGameplayPrizes searches each
            // winner's id list for LocalUserId.
            LocalUserId = localUserId;
            Mode = GetMode(winners);
            PrizesWon = GetPrizesSummary(winners, achievements);
        }

        /// <summary>
        /// Expects at least one entry: indexing an empty list throws, so the object can't be built
        /// without winners.
        /// </summary>
        private BingoGameClient.BingoGameMode GetMode(List<BingoWinners> winners)
        {
            return winners[0].RoomType;
        }

        private BingoPrizesSummary GetPrizesSummary(List<BingoWinners> winners, UserAchievementsWrapper achievements)
        {
            var summary = new BingoPrizesSummary();

            AddGameplayPrizes(winners, summary);
            AddAchievements(achievements, summary);

            return summary;
        }

        private void AddGameplayPrizes(List<BingoWinners> winners, BingoPrizesSummary summary)
        {
            foreach (var winner in winners) {
                // The position found in IdWinners is reused to index NumCardsWinners, so both
                // arrays are read as parallel per-winner data.
                var winnerIndex = winner.IdWinners.IndexOf(LocalUserId);
                if (winnerIndex >= 0)
                {
                    // Tombolino is rewarded as exactly one card, regardless of card count or coin
                    // value.
                    if (winner.PriceType == BingoWinners.Type.Tombolino)
                    {
                        summary.AddGameplayPrizeWon(winner.PriceType, new BingoPrize(BingoPrizeOrigin.GAMEPLAY, BingoPrizeType.CARDS, 1));
                    }
                    else
                    {
                        // Coins scale with how many of the user's cards won: CoinsPerCard 200 and
                        // NumCardsWinners[i] = 3 give a prize of 600.
                        summary.AddGameplayPrizeWon(winner.PriceType, new BingoPrize(BingoPrizeOrigin.GAMEPLAY, BingoPrizeType.COINS, winner.CoinsPerCard * winner.NumCardsWinners[winnerIndex]));
                    }
                }
            }
        }

        public void AddAchievements(UserAchievementsWrapper achievements, BingoPrizesSummary summary)
        {
            // A null wrapper adds no achievements; gameplay prizes already added stay in the
            // summary.
            if (achievements == null)
            {
                return;
            }
            
            foreach (var achievement in achievements.GetPrizes())
            {
                // A lucky-ball achievement is not stored as a single prize; each of its benefits
                // becomes its own LUCKY_BALL prize.
                if (achievement.PrizeType == PrizeType.LUCKY_BALL)
                {
                    AddLuckyBallBenefits(achievement, summary);
                }
                else
                {
                    // Other achievements keep their own amount; an unmapped origin or currency
                    // yields NONE, which every total then ignores.
                    summary.AddAchievementWon(new BingoPrize(GetAchievementOrigin(achievement), GetAchievementPrizeType(achievement), achievement.Amount));
                }
            }
        }

        private void AddLuckyBallBenefits(UserAchievementWrapper achievement, BingoPrizesSummary summary) 
        {
            foreach (var benefit in achievement.GetBenefits()) 
            {
                AddLuckyBallBenefit(benefit, summary);
            }
        }

        private void AddLuckyBallBenefit(Benefit benefit, BingoPrizesSummary summary)
        {
            var origin = BingoPrizeOrigin.LUCKY_BALL;
            
            // A benefit that is none of coins, points or gift card adds nothing.
            if (benefit.IsCoins())
            {
                summary.AddAchievementWon(new BingoPrize(origin, BingoPrizeType.COINS, benefit.IntValue));
            }
            else if (benefit.IsPoints()) 
            {
                summary.AddAchievementWon(new BingoPrize(origin, BingoPrizeType.POINTS, benefit.IntValue));
            }
            else if (benefit.IsGiftcard()) 
            {
                // Gift cards count as cards, using the item amount rather than IntValue.
                var amount = benefit.GetItemAmount();
                summary.AddAchievementWon(new BingoPrize(origin, BingoPrizeType.CARDS, amount));
            }
        }

        private BingoPrizeOrigin GetAchievementOrigin(UserAchievementWrapper prize)
        {
            if (prize.PrizeType == PrizeType.BUY_CARD)
            {
                return BingoPrizeOrigin.BUY_CARD;
            }
            if (prize.PrizeType == PrizeType.CHEST)
            {
                return BingoPrizeOrigin.CHEST;
            }
            if (prize.PrizeType == PrizeType.LUCKY_BALL)
            {
                return BingoPrizeOrigin.LUCKY_BALL;
            }
            return BingoPrizeOrigin.NONE;
        }

        private BingoPrizeType GetAchievementPrizeType(UserAchievementWrapper prize)
        {
            switch (prize.CurrencyType)
            {
                case CurrencyType.Coins: return BingoPrizeType.COINS;
                case CurrencyType.Exp: return BingoPrizeType.POINTS;
                case CurrencyType.Credits: return BingoPrizeType.CREDITS;
                default: return BingoPrizeType.NONE;
            }
        }

        /// <summary>
        /// Only the prize matching the room mode counts, so a Tombola prize in a BINGO room does
        /// not make this true; a stored prize of amount 0 still does, since only its presence is
        /// tested.
        /// </summary>
        public bool WonTopPrize()
        {
        return WonTombola() || WonBingo();
        }

        private bool WonTombola() 
        {
            return Mode == BingoGameClient.BingoGameMode.TOMBOLA && PrizesWon.GetGameplayPrizeWon(BingoWinners.Type.Tombola) != BingoPrize.NONE;
        }

        private bool WonBingo() 
        {
            return Mode == BingoGameClient.BingoGameMode.BINGO && PrizesWon.GetGameplayPrizeWon(BingoWinners.Type.Bingo) != BingoPrize.NONE;
        }

        public bool HasWonAnyGameplayPrize()
        {
            return PrizesWon.HasWonAnyGameplayPrize();
        }

        public long GetTotalChestCoins()
        {
            return PrizesWon.GetTotalAmount(BingoPrizeOrigin.CHEST, BingoPrizeType.COINS);
        }

        public long GetTotalChestPoints()
        {
            return PrizesWon.GetTotalAmount(BingoPrizeOrigin.CHEST, BingoPrizeType.POINTS);
        }

        public BingoWinners.Type[] GetGameplayPrizeTypesWon()
        {
            return PrizesWon.GetGameplayPrizesTypesWon();
        }

        public BingoPrize[] GetGameplayPrizesWon()
        {
            return PrizesWon.GetGameplayPrizesWon();
        }

        public long GetTotalGameplayCoins()
        {
            return PrizesWon.GetTotalAmount(BingoPrizeOrigin.GAMEPLAY, BingoPrizeType.COINS);
        }

        public long GetTotalGameplayCards()
        {
            return PrizesWon.GetTotalAmount(BingoPrizeOrigin.GAMEPLAY, BingoPrizeType.CARDS);
        }

        public long GetTotalBuyCardsPoints()
        {
            return PrizesWon.GetTotalAmount(BingoPrizeOrigin.BUY_CARD, BingoPrizeType.POINTS);
        }

        public long GetTotalLuckyBallCoins()
        {
            return PrizesWon.GetTotalAmount(BingoPrizeOrigin.LUCKY_BALL, BingoPrizeType.COINS);
        }

        public long GetLuckyBallPoints()
        {
            return PrizesWon.GetTotalAmount(BingoPrizeOrigin.LUCKY_BALL, BingoPrizeType.POINTS);
        }

        public long GetLuckyBallCards()
        {
            return PrizesWon.GetTotalAmount(BingoPrizeOrigin.LUCKY_BALL, BingoPrizeType.CARDS);
        }

        /// <summary>
        /// Counts distinct winner types won, not cards or coins.
        /// </summary>
        public int GetGameplayPrizesCount()
        {
            return GetGameplayPrizeTypesWon().Length;
        }

        public int GetChestPrizesCount()
        {
            return PrizesWon.GetAchievementCount(BingoPrizeOrigin.CHEST);
        }

        /// <summary>
        /// Sums every lucky-ball type, so lucky-ball prizes that all have amount 0 leave this
        /// false.
        /// </summary>
        public bool HasLuckyBallAchievements()
        {
            return PrizesWon.GetTotalAmount(BingoPrizeOrigin.LUCKY_BALL, BingoPrizeType.ALL) > 0;
        }
    }
}
