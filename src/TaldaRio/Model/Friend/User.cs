using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Model.Friend
{
    /// <summary>
    /// A user record. Id defaults to -1 and Locale to "en" when the key is missing.
    /// </summary>
    public class User : SFSObjectWrapper<User>
    {
        public User(object obj) : base(obj) { }

        public long Id { get { return GetLong("id", -1); } }

        public string Nickname { get; private set; }
        public string RealName { get; private set; }

        public string Locale { get { return GetString("locale", "en"); } }

        /// <summary>
        /// Names are HTML-decoded once per refresh. Empty or null results are stored as an empty
        /// string, so Nickname and RealName are never null after this runs.
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();

            //If user's nickname is not valid, use empty string.
            var decodedNickname = UnicodeUtils.FromHtmlEncodeToString(GetString("nickname"));
            Nickname = !string.IsNullOrEmpty(decodedNickname) ? decodedNickname : string.Empty;

            //If user's real name is not valid, use empty string.
            var decodedRealname = UnicodeUtils.FromHtmlEncodeToString(GetString("realName"));
            RealName = !string.IsNullOrEmpty(decodedRealname) ? decodedRealname : string.Empty;
        }
    }
}
