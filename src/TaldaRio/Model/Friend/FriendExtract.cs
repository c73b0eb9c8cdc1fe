/*
 * Wraps one friend entry from server data and exposes its relationship, game, game type, server,
 * last login, level and a local gift-sent flag. UpdateObject rebuilds these from the wrapped data,
 * and the setters mark the object dirty when something changes. Two comparers order friends: one
 * counts any friend with a server as online, and the other only counts friends whose video game id
 * matches the running client. Dirty state spreads downward: setting it reaches the child wrappers,
 * and reading it checks them too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Friend
{
    public class FriendExtract : SFSObjectWrapper<FriendExtract>
    {
        public FriendExtract(object obj) : base(obj) { }
        public UserFriend Relationship { get; private set; }
        public VideoGame VideoGame { get; private set; }
        public VideoGameType VideoGameType { get; private set; }
        public Server Server { get; private set; }
        public long LastLogin { get; private set; }
        public int Level { get; private set; }
        /// <summary>
        /// Local flag not read from the server data. UpdateObject resets it to false on every
        /// refresh.
        /// </summary>
        public bool giftSent { get; private set; }


        /// <summary>
        /// Child objects are rebuilt from their keys, and a missing key passes an empty Hashtable
        /// to CreateOrNull, except the server: a friend without one is offline and has none.
        /// LastLogin and Level come from the raw object.
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();
            Relationship = CreateOrNull<UserFriend>(GetObject("relationship", new Hashtable()));
            VideoGame = CreateOrNull<VideoGame>(GetObject("videoGame", new Hashtable()));
            VideoGameType = CreateOrNull<VideoGameType>(GetObject("videoGameType", new Hashtable()));
            Server = CreateOrNull<Server>(GetObject("server"));
            LastLogin = GetLong("lastLogin");
            Level = GetInt("level");
            giftSent = false;
        }

        /// <summary>
        /// UserFriend.SetFavorite writes the flag and marks the relationship dirty, and that state
        /// is then raised to this extract. Relationship must be set.
        /// </summary>
        public void SetFavorite(bool fav)
        {
            Relationship.SetFavorite(fav);
            if (Relationship.IsDirty())
                SetDirty();
        }

        /// <summary>
        /// The parameter named received is stored as giftSent. SetDirty runs only when the value
        /// changes, so repeating the same value leaves the dirty state alone.
        /// </summary>
        public void SetGiftSent(bool received)
        {
            if (giftSent != received)
            {
                giftSent = received;
                SetDirty();
            }
        }

        public static IComparer<FriendExtract> PreferedSort()
        {
            return new FriendsPreferedSort();
        }
        public static IComparer<FriendExtract> PerGameSort()
        {
            return new FriendsPerGameSort();
        }

        private class FriendsPreferedSort : IComparer<FriendExtract>
        {
            public int Compare(FriendExtract x, FriendExtract y)
            {
                // Sort by: Online, Favourite, lastLogin
                return
                    (~Comparison.Of<bool>(x.Server != null, y.Server != null)
                    |
                    ~Comparison.Of<bool>(x.Relationship.Favourite, y.Relationship.Favourite)
                    |
                    ~Comparison.Of<long>(x.LastLogin, y.LastLogin)).Ord;
            }
        }
        private class FriendsPerGameSort : IComparer<FriendExtract>
        {
            public int Compare(FriendExtract x, FriendExtract y)
            {
                // Example: with the client on game id 3, a friend whose VideoGame.Id is 5, or who
                // has no VideoGame, gets false here. A friend on game 3 without a Server is also
                // compared as offline below.
                bool isRightGameX = (x.VideoGame != null && x.VideoGame.Id == GameController.Instance.Client.IdVideoGame);
                bool isRightGameY = (y.VideoGame != null && y.VideoGame.Id == GameController.Instance.Client.IdVideoGame);
                // Sort by: Online (Filtered by Game), Favourite, lastLogin
                return
                    (~Comparison.Of<bool>(x.Server == null ? false : isRightGameX, y.Server == null ? false : isRightGameY)
                    |
                    ~Comparison.Of<bool>(x.Relationship.Favourite, y.Relationship.Favourite)
                    |
                    ~Comparison.Of<long>(x.LastLogin, y.LastLogin)).Ord;
            }
        }

        #region Dirty Management

        /// <summary>
        /// Cascades to Relationship, VideoGame and Server when they exist, so SetDirty(false) on
        /// the extract clears those children too.
        /// </summary>
        public override void SetDirty(bool dirty = true)
        {
            base.SetDirty(dirty);

            if (Relationship != null)
                Relationship.SetDirty(dirty);
            if (VideoGame != null)
                VideoGame.SetDirty(dirty);
            if (Server != null)
                Server.SetDirty(dirty);
        }
        /// <summary>
        /// Returns true if this object's own flag is set; otherwise it returns true if any of the
        /// same three children reports dirty.
        /// </summary>
        public override bool IsDirty()
        {
            if (!base.IsDirty())
            {
                if (Relationship != null && Relationship.IsDirty()) return true;
                if (VideoGame != null && VideoGame.IsDirty()) return true;
                if (Server != null && Server.IsDirty()) return true;
            }
            else return true;

            return false;
        }

        #endregion
    }
}
