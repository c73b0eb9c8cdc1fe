/*
 * Wraps the relationship between the player and one friend: the nested friend User, flags and the
 * login type. Favourite, Banned, LastUpdate and authType are read from the wrapped data on each
 * access, so a write from SetFavorite shows up at once. GetDisplayName picks the name to show from
 * the auth type and the friend's names.
 */
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Friend
{
    public class UserFriend : SFSObjectWrapper<UserFriend>
    {
        public UserFriend(object obj) : base(obj) { }

        public User Friend { get; private set; }
        public bool Favourite { get { return GetBool("favourite"); } }
        public bool Banned { get { return GetBool("banned"); } }
        public long LastUpdate { get { return GetLong("lastUpdate"); } }
        public AuthType authType { get { return ParseAuthType(_authType); } }

        private string _authType { get { return GetString("authType", string.Empty); } }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Friend = CreateOrNull<User>(GetObject("friend", new Hashtable()));
        }
        public void SetFavorite( bool fav )
        {
            SetBool("favourite", fav);
            SetDirty();
        }

        private AuthType ParseAuthType(string type)
        {
            return type.ToEnum<AuthType>();
        }

        public bool ShouldShowRealName()
        {
            return authType == AuthType.Facebook;
        }

        public string GetDisplayName()
        {
            // Example: a Facebook friend with RealName "" falls back to Nickname, and a Miniplay
            // friend with Nickname "" gets FriendListManager.PLACEHOLDER_NAME. Friend must not be
            // null here.
            string nameToDisplay = (ShouldShowRealName() && !string.IsNullOrEmpty(Friend.RealName)) ? Friend.RealName : Friend.Nickname;
            return string.IsNullOrEmpty(nameToDisplay) ? FriendListManager.PLACEHOLDER_NAME : nameToDisplay;
        }

        public enum AuthType
        {
            Facebook,
            Miniplay,
            Gamescom,
            Talsavik,
            Unkown
        }

        public override void SetDirty(bool dirty = true)
        {
            base.SetDirty(dirty);
            if (Friend != null)
                Friend.SetDirty(dirty);
        }
        public override bool IsDirty()
        {
            return base.IsDirty() || (Friend != null && Friend.IsDirty());
        }
    }
}
