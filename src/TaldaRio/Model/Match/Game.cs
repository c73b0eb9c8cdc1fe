/*
 * Wraps a match record. Id, name, coins, user limit and dates are read from the data on each
 * access. UpdateObject caches the nested video game, the per-player coin entries, the game
 * configuration and the parsed status. PreferedSort returns a comparer that uses EndDate alone.
 */
using System.Collections.Generic;
using System.Collections;
using TaldaRio;
using TaldaRio.Model.Friend;

namespace TaldaRio.Model.Match
{
    public class Game : SFSObjectWrapper<Game>
    {
        /// <summary>
        /// GameStatus is Unknown for any status string other than the four exact upper-case names.
        /// </summary>
        public enum EGameStatus
        {
            New,
            Running,
            Finished,
            Destroyed,
            Unknown
        }

        // CONSTRUCTOR
        public Game(object obj) : base(obj)
        {
        }

        public long Id
        {
            get
            {
                return GetLong("id", -1);
            }
        }

        public string Name
        {
            get
            {
                return GetString("name", string.Empty);
            }
        }

        public EGameStatus GameStatus { get; private set; }

        public long Coins
        {
            get
            {
                return GetLong("coins", -1);
            }
        }

        public int MaxUsers
        {
            get
            {
                return GetInt("maxUsers", -1);
            }
        }

        /// <summary>
        /// CreationDate and EndDate fall back to -1 when absent, so a game without "endDate" takes
        /// part in PreferedSort with -1.
        /// </summary>
        public long CreationDate
        {
            get
            {
                return GetLong("creationDate", -1);
            }
        }

        public long EndDate
        {
            get
            {
                return GetLong("endDate", -1);
            }
        }

        public VideoGame VideoGame { get; private set; }

        public List<UserGameCoins> UserGameCoinsList { get; private set; }

        public GameConfig GameConfig { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // Unlike GiftModel, these calls pass an empty Hashtable or ArrayList as the fallback
            // instead of null.
            VideoGame = SFSObjectWrapper<VideoGame>.CreateOrNull(GetObject("videoGame", new Hashtable()));
            UserGameCoinsList = SFSObjectWrapper<UserGameCoins>.CreateFromArray(GetCollection("userGameCoins", new ArrayList()));
            GameConfig = SFSObjectWrapper<GameConfig>.CreateOrNull(GetObject("gameConfig", new Hashtable()));

            GameStatus = ParseGameStatus(GetString("gameStatus", string.Empty));
        }

        /// <summary>
        /// Example: "RUNNING" gives Running, while "Running" or "" gives Unknown. A null string
        /// skips every check and also gives Unknown.
        /// </summary>
        private EGameStatus ParseGameStatus(string gameStatus)
        {
            if (gameStatus != null)
            {
                if (gameStatus == "NEW")
                {
                    return EGameStatus.New;
                }

                if (gameStatus == "RUNNING")
                {
                    return EGameStatus.Running;
                }

                if (gameStatus == "FINISHED")
                {
                    return EGameStatus.Finished;
                }

                if (gameStatus == "DESTROYED")
                {
                    return EGameStatus.Destroyed;
                }
            }

            return EGameStatus.Unknown;
        }

        public static IComparer<Game> PreferedSort()
        {
            return new GamePreferedSort();
        }


        // INNER CLASSES
        private class GamePreferedSort : IComparer<Game>
        {
            public int Compare(Game x, Game y)
            {
                // Only EndDate takes part in the ordering; the direction comes from Comparison.Of
                // and its ~ operator.
                return (~Comparison.Of<long>(x.EndDate, y.EndDate)).Ord;
            }
        }
    }
}
