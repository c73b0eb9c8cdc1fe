/*
 * Wraps a friend request with its two users and last update time. UpdateObject builds User and
 * Friend from the "user" and "friend" keys, passing null when a key is missing. The dirty methods
 * cascade to both users.
 */
using TaldaRio;

namespace TaldaRio.Model.Friend
{
    public class UserFriendRequest : SFSObjectWrapper<UserFriendRequest>
    {
        public UserFriendRequest(object obj) : base(obj) { }

        public User User { get; private set; }
        public User Friend { get; private set; }
        public long LastUpdate { get { return GetLong("lastUpdate"); } }
        /// <summary>
        /// True when the request's user id differs from GameClient.Instance.IdUser. Reading it
        /// needs User to be set.
        /// </summary>
        public bool IsSent { get { return User.Id != GameClient.Instance.IdUser; } }

        public override void UpdateObject()
        {
            base.UpdateObject();
            User = CreateOrNull<User>(GetObject("user", null));
            Friend = CreateOrNull<User>(GetObject("friend", null));
        }

        #region Dirty Management

        public override void SetDirty(bool dirty = true)
        {
            base.SetDirty(dirty);

            if (User != null)
                User.SetDirty(dirty);
            if (Friend != null)
                Friend.SetDirty(dirty);
        }
        public override bool IsDirty()
        {
            if (!base.IsDirty())
            {
                if (User != null && User.IsDirty()) return true;
                if (Friend != null && Friend.IsDirty()) return true;
            }
            else return true;

            return false;
        }

        #endregion
    }
}
