/*
 * A tweet as delivered in an SFS object. UpdateObject rebuilds the user and a single entity list,
 * with media entities first and URL entities after. It marks the status valid only when all three
 * reply fields are present. GetText and GetFirstValidEntity walk that list in order, so media
 * entities are handled before URL ones.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio.Model.Twitter
{
    public class TwitterStatus : SFSObjectWrapper<TwitterStatus>
    {
        public TwitterUser User;

        public TwitterStatus( object obj ) : base( obj )
        {
        }

        public long ID
        {
            get { return GetLong( "id", -1L ); }
        }

        public string RawText
        {
            get { return GetString( "text", string.Empty ); }
        }

        public List<ITwitterEntity> Entities = new List<ITwitterEntity>();

        public bool IsValid { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();

            User = SFSObjectWrapper<TwitterUser>.CreateOrNull( GetObject( "user", new SFSObject() ) );

            Entities.Clear();
            Entities.AddRange( SFSObjectWrapper<TwitterMediaEntity>.CreateFromArray( GetCollection( "mediaEntities", new SFSArray() ) ).ToArray() );
            Entities.AddRange( SFSObjectWrapper<TwitterURLEntity>.CreateFromArray( GetCollection( "urlEntities", new SFSArray() ) ).ToArray() );

            // A missing reply status or user ID reads as -1 and an empty screen name fails the
            // check, so any one missing field makes IsValid false.
            IsValid = GetLong( "inReplyToStatusId", -1L ) != -1 &&
                      GetLong( "inReplyToUserId", -1L ) != -1 &&
                      !string.IsNullOrEmpty( GetString( "inReplyToScreenName", string.Empty ) );
        }

        public string GetText()
        {
            var text = RawText;
            // One entity after another, media text is cut out and URL text is swapped for its
            // display form, and only then is the result trimmed.
            foreach ( var entity in Entities )
                text = entity.Replace( text );
            return text.Trim();
        }

        public ITwitterEntity GetFirstValidEntity()
        {
            foreach ( var entity in Entities )
            {
                if ( entity.IsValid() )
                    return entity;
            }
            return null;
        }

        public string GetStatusURL()
        {
            return $"https://twitter.com/{User.ScreenName}/status/{ID}";
        }

        public void OpenInBrowser()
        {
            Utils.OpenInWebView( GetStatusURL(), false, true, true );
        }
    }
}
