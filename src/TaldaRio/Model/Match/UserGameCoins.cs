/*
 * Wraps one player's entry in a match: flags for playing and forced exit, coin amounts, and the
 * player reference built in UpdateObject. PreferedSort builds a comparer with two keys: whether
 * the player won coins and whether the player is the logged-in user.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Model.Friend;

namespace TaldaRio.Model.Match
{
    public class UserGameCoins : SFSObjectWrapper<UserGameCoins>
    {
        // CONSTRUCTOR
        public UserGameCoins(object obj) : base(obj)
        {
        }

        /// <summary>
        /// This resolves to the User type in this namespace, the match-level player reference, not
        /// TaldaRio.User.
        /// </summary>
        public User User { get; private set; }

        public bool Playing
        {
            get
            {
                return GetBool("playing", false);
            }
        }

        public bool ForcedExit
        {
            get
            {
                return GetBool("forcedExit", false);
            }
        }

        public long Coins
        {
            get
            {
                return GetLong("coins", -1);
            }
        }

        public long WonCoins
        {
            get
            {
                // Falls back to -1 when absent; the comparer treats -1 the same as 0, since both
                // fail the greater-than-zero test.
                return GetLong("wonCoins", -1);
            }
        }

        public override void UpdateObject()
        {
            base.UpdateObject();

            User = SFSObjectWrapper<User>.CreateOrNull(GetObject("user", new Hashtable()));
        }

        public static IComparer<UserGameCoins> PreferedSort()
        {
            return new UserGameCoinsPreferedSort();
        }


        // INNER CLASSES
        private class UserGameCoinsPreferedSort : IComparer<UserGameCoins>
        {
            public int Compare(UserGameCoins x, UserGameCoins y)
            {
                // The id is read from GameClient.Instance on each comparison, and User.Id is
                // widened to long for the equality test. Example: with idUser 42, an entry whose
                // user id is 42 gets true for the second key.
                long idUser = GameClient.Instance.IdUser;

                return (
                    ~Comparison.Of<bool>(x.WonCoins > 0, y.WonCoins > 0) |
                    ~Comparison.Of<bool>(x.User.Id == idUser, y.User.Id == idUser)).Ord;
            }
        }
    }
}
