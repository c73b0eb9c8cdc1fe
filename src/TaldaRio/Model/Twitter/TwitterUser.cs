/*
 * A tweet author read from an SFS object. UpdateObject derives the display name by prefixing the
 * screen name with '@', so an empty screen name yields just '@', and the name changes only on
 * update.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

namespace TaldaRio.Model.Twitter
{
    public class TwitterUser : SFSObjectWrapper<TwitterUser>
    {
        public TwitterUser( object obj ) : base( obj )
        {
        }

        public long ID
        {
            get { return GetLong( "id", -1L ); }
        }

        public string ScreenName
        {
            get { return GetString( "screenName", string.Empty ); }
        }

        public string DisplayName { get; private set; }

        public string ProfileImageURL
        {
            get { return GetString( "profileImageURL", string.Empty ); }
        }

        public override void UpdateObject()
        {
            base.UpdateObject();

            DisplayName = "@" + ScreenName;
        }
    }
}
