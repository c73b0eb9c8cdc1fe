/*
 * Wraps the server's game-status object for a 75-ball game. Scalar settings such as prizes,
 * counters and timing are read from the wrapped data on each property access, while thrown balls,
 * winner lists, pattern ids and multipliers are snapshots rebuilt only in UpdateObject. A refresh
 * through UpdateObject also drops the attached player status, and UpdatePlayerStatus then decides
 * which incoming player status to keep.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio.Bingo
{
    public class Bingo75GameStatus : SFSObjectWrapper<Bingo75GameStatus>
    {
        public Bingo75GameStatus(object obj) : base(obj)
        {
        }

        public int Version
        {
            get { return GetInt("version", 0); }
        }

        public long GameId
        {
            get { return GetLong("gameId", 0); }
        }

        public string State
        {
            get { return GetString("state", string.Empty); }
        }

        public int[] ThrownBalls { get; private set; }

        public int CalledBingos
        {
            get { return GetInt("calledBingos", 0); }
        }

        public int CalledDoubleBingos
        {
            get { return GetInt("calledDoubleBingos", 0); }
        }

        public int CalledJackpotBingos
        {
            get { return GetInt("calledJackpotBingos", 0); }
        }

        public int MaxBingos
        {
            get { return GetInt("maxBingos", 0); }
        }

        public int MaxDoubleBingos
        {
            get { return GetInt("maxDoubleBingos", 0); }
        }

        public int MaxJackpotBingos
        {
            get { return GetInt("maxJackpotBingos", 0); }
        }

        public long Jackpot
        {
            get { return GetLong("jackpot", 0); }
        }

        public long BingoPrize
        {
            get { return GetLong("bingoPrize", 0); }
        }

        public long BingoSpecialPrize
        {
            get { return GetLong("bingoSpecialPrize", 0); }
        }

        public long DoubleBingoPrize
        {
            get { return GetLong("doubleBingoPrize", 0); }
        }

        public long JackpotBingoPrize
        {
            get { return GetLong("jackpotBingoPrize", 0); }
        }

        public string BingoPrizeCurrencyType
        {
            get { return GetString("bingoPrizeCurrencyType", string.Empty); }
        }

        public string BingoSpecialPrizeCurrencyType
        {
            get { return GetString("bingoSpecialPrizeCurrencyType", string.Empty); }
        }

        public string DoubleBingoPrizeCurrencyType
        {
            get { return GetString("doubleBingoPrizeCurrencyType", string.Empty); }
        }

        public string JackpotBingoPrizeCurrencyType
        {
            get { return GetString("jackpotBingoPrizeCurrencyType", string.Empty); }
        }

        public long PriceCard
        {
            get { return GetLong("priceCard", 0); }
        }

        public string[] PatternsUIDs { get; private set; }

        public string[] DoubleBingoPatternsUIDs { get; private set; }

        public string[] JackpotPatternsUIDs { get; private set; }

        public int MsPerBall
        {
            get { return GetInt("msPerBall", 0); }
        }

        public bool AutoMark
        {
            get { return GetBool("autoMark", false); }
        }

        public List<List<Bingo75Winner>> Winners { get; private set; }

        public List<List<Bingo75Winner>> WinnersDoubleBingo { get; private set; }

        public List<List<Bingo75Winner>> WinnersJackpotBingo { get; private set; }

        public List<List<Bingo75Winner>> WinnersSpecial { get; private set; }

        public int[] MultipliersPerWinnerPosition { get; private set; }

        public List<Pair<int, int>> PrizeMultipliersPerBallPosition { get; private set; }

        public bool SpecialRound
        {
            get { return GetBool("specialRound", false); }
        }

        public string RateUid
        {
            get { return GetString("rateUID", string.Empty); }
        }
    
        public bool DisableNormalCardPurchase
        {
            get { return GetBool("disableNormalCardPurchase", false); }
        }

        /// <summary>
        /// Defaults to -1 when the key is absent, unlike most counters here, which default to 0.
        /// </summary>
        public int MaxBallToSpecialPrize
        {
            get { return GetInt("maxBallToSpecialPrize", -1); }
        }

        public long StopInputAt
        {
            get { return GetLong("stopInputAt", 0); }
        }

        /// <summary>
        /// Defaults to 2, not 0, when the key is absent.
        /// </summary>
        public int NumBallsToHint
        {
            get { return GetInt("numBallsToHint", 2); }
        }
    
        public int NumBallsToHintSpecial
        {
            get { return GetInt("numBallsToHintSpecial", 0); }
        }

        /// <summary>
        /// An absent key gives -1, as it does for the special variant below.
        /// </summary>
        public int NumBallsToAutoCallBingo
        {
            get { return GetInt("numBallsToAutoCallBingo", -1); }
        }

        public int NumBallsToAutoCallBingoSpecial
        {
            get { return GetInt("numBallsToAutoCallBingoSpecial", -1); }
        }

        public Bingo75PlayerStatus PlayerStatus { get; private set; }

        /// <summary>
        /// The cached members change only when this runs again; each gets a non-null default when
        /// its key is missing.
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();

            ThrownBalls = GetIntArray("thrownBalls", new int[] { });

            // Each winner list is built from its own key; a missing key passes an empty SFSArray
            // rather than null.
            Winners = SFSObjectWrapper<Bingo75Winner>.CreateFromMatrix(GetCollection("winners", new SFSArray()));
            WinnersDoubleBingo = SFSObjectWrapper<Bingo75Winner>.CreateFromMatrix(GetCollection("winnersDoubleBingo", new SFSArray()));
            WinnersJackpotBingo = SFSObjectWrapper<Bingo75Winner>.CreateFromMatrix(GetCollection("winnersJackpotBingo", new SFSArray()));
            WinnersSpecial = SFSObjectWrapper<Bingo75Winner>.CreateFromMatrix(GetCollection("winnersSpecial", new SFSArray()));

            PatternsUIDs = GetStringArray("patternsUIDs", new string[] { });
            DoubleBingoPatternsUIDs = GetStringArray("doubleBingoPatternsUIDs", new string[] { });
            JackpotPatternsUIDs = GetStringArray("jackpotPatternsUIDs", new string[] { });

            MultipliersPerWinnerPosition = GetIntArray("multipliersPerWinnerPosition", new int[] { });
            // The as-cast turns a collection of any other kind into null, which GetPairArray
            // answers with an empty list.
            PrizeMultipliersPerBallPosition = GetPairArray(GetCollection("prizeMultipliersPerBallPosition", new SFSArray()) as SFSArray);

            // Clearing here means the first UpdatePlayerStatus after a refresh is accepted
            // whatever its step.
            PlayerStatus = null;
        }

        /// <summary>
        /// Keeps the held status unless the incoming one has a higher step or belongs to another
        /// game. Example: holding step 5 of game 10, an incoming step 4 of game 10 is ignored, step
        /// 6 of game 10 replaces it, and step 1 of game 11 also replaces it.
        /// </summary>
        public void UpdatePlayerStatus(Bingo75PlayerStatus playerStatus)
        {
            if (PlayerStatus == null || playerStatus.Step > PlayerStatus.Step || playerStatus.GameId != PlayerStatus.GameId)
            {
                PlayerStatus = playerStatus;
            }
        }
        
        /// <summary>
        /// Each element is read as an int array; only its first two values are kept, and shorter
        /// entries are skipped. Example: [[5,2],[10],[20,3,9]] gives (5,2) and (20,3); a null or
        /// empty array gives an empty list.
        /// </summary>
        private List<Pair<int, int>> GetPairArray(SFSArray array)
        {
            var result = new List<Pair<int, int>>();

            if (array != null && array.Size() > 0)
            {
                for (var i = 0; i < array.Size(); i++)
                {
                    var sfsArrayValues = array.GetIntArray(i);
                    if (sfsArrayValues.Length >= 2)
                    {
                        result.Add(new Pair<int, int>(sfsArrayValues[0], sfsArrayValues[1]));
                    }
                }
            }

            return result;
        }
    }
}
