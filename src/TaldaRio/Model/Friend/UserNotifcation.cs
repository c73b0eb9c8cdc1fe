/*
 * Turns entries from several friend lists into one notification shape: the other user, when the
 * entry last changed, whether it counts as sent, and a type the caller sets with setType.
 */
using System.Collections;

namespace TaldaRio.Model.Friend
{
    public class UserNotifcation : SFSObjectWrapper<UserNotifcation>
    {
        public UserNotifcation(object obj) : base(obj) { }

        public User User { get; private set; }
        public long LastUpdate { get; private set; }
        public bool IsSent { get; private set; }
        public type notificationType { get; private set; }

        //friendships/ list of users blocked by me
        public override void UpdateObject()
        {
            base.UpdateObject();

            var currUser = CreateOrNull<User>(GetObject("user", null));
            var currFriends = CreateOrNull<User>(GetObject("friend", null));
            // With neither key present, the whole object is read as the user and IsSent is false.
            // Otherwise, say the current user is 20: a user id of 10 makes IsSent true and User
            // that user. A user id of 20 takes User from "friend", or from an empty Hashtable if
            // that key is missing.
            if (currUser == null && currFriends == null)
            {
                User = CreateOrNull<User>(ToHash());
                IsSent = false;
            }
            else
            {
                IsSent = (currUser != null) && (currUser.Id != GameClient.Instance.IdUser);
                User = IsSent ? currUser : CreateOrNull<User>(GetObject("friend", new Hashtable()));
            }
            // Falls back to "registrationDate" when "lastUpdate" is absent.
            LastUpdate = ContainsKey("lastUpdate") ? GetLong("lastUpdate") : GetLong("registrationDate");
        }

        // specifies which type of user notification this is 
        public void setType(type type)
        {
            notificationType = type;
        }

        #region Dirty Management

        public override void SetDirty(bool dirty = true)
        {
            base.SetDirty(dirty);

            if (User != null)
                User.SetDirty(dirty);
        }
        public override bool IsDirty()
        {
            if (!base.IsDirty())
            {
                if (User != null && User.IsDirty()) return true;
            }
            else return true;

            return false;
        }

        #endregion

        public enum type
        {
            received,
            sent,
            blocked
        }

    }
}
