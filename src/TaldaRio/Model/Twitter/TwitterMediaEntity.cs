/*
 * Media entities of a tweet. UpdateObject maps the raw type string to an enum, wraps the size
 * list, labels each size by its position and logs an error when the count differs from the enum.
 * CalcBestSize then picks the size nearest a target width, which decides the size suffix
 * GetRemoteResource appends to the media URL; until then the suffix falls back to medium. Only
 * photos count as valid.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio.Model.Twitter
{
    public class TwitterMediaEntity : TwitterEntity<TwitterMediaEntity>
    {
        public enum MediaEntityType
        {
            Photo,
            Video,
            Gif,
            Unknown
        }

        public TwitterMediaEntity.MediaEntityType Type;

        public TwitterMediaEntity( object obj ) : base( obj )
        {
        }

        public string Url
        {
            get { return GetString( "mediaURLHttps", string.Empty ); }
        }

        public long ID
        {
            get { return GetLong( "id", -1L ); }
        }

        public List<TwitterMediaSize> Sizes { get; private set; }
        public TwitterMediaSize BestSize { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();

            // Type strings are matched exactly, and anything else, including a missing key,
            // becomes Unknown.
            var type = GetString( "type", string.Empty );
            switch ( type )
            {
                case "photo":
                    Type = MediaEntityType.Photo;
                    break;
                case "video":
                    Type = MediaEntityType.Video;
                    break;
                case "animated_gif":
                    Type = MediaEntityType.Gif;
                    break;
                default:
                    Type = MediaEntityType.Unknown;
                    break;
            }

            Sizes = SFSObjectWrapper<TwitterMediaSize>.CreateFromArray( GetCollection( "sizes", new SFSArray() ) );

            // Sizes get their type by position: index 0 becomes thumb, 1 small, 2 medium and 3
            // large, so the array order must match the enum order. With any other count no types
            // are set, and each size keeps the medium default from its constructor.
            int size = Utils.GetName<TwitterMediaSize.TwitterMediaSizeType>().Length;
            if ( Sizes.Count == size )
            {
                for ( int i = 0; i < size; ++i )
                {
                    Sizes[i].SetType( ( TwitterMediaSize.TwitterMediaSizeType ) i );
                }
            }
            else
            {
                PSLog.E().Invoke( "TwitterMediaSize.TwitterMediaSizeType has different sizes as expected, adjust TwitterMediaSize.TwitterMediaSizeType to https://dev.twitter.com/overview/api/entities-in-twitter-objects#media" );
            }
        }

        public override bool IsValid()
        {
            return base.IsValid() && Type == MediaEntityType.Photo;
        }

        public override string GetRemoteResource()
        {
            // Produces the URL, a colon and the enum name, so ':large' is appended when BestSize
            // is the large entry.
            return $"{Url}:{GetSizeType()}";
        }

        public TwitterMediaSize.TwitterMediaSizeType GetSizeType()
        {
            if ( BestSize == null )
            {
                return TwitterMediaSize.TwitterMediaSizeType.medium;
            }
            else
            {
                return BestSize.Type;
            }
        }

        /// <summary>
        /// Returns the size whose Width is closest to the given width. On a tie the earlier one
        /// wins, since only a strictly smaller delta replaces it. For example, width 600 against
        /// widths 150, 340, 600 and 1024 gives deltas 450, 260, 0 and 424 and picks 600. With no
        /// sizes BestSize is reset to null and false is returned.
        /// </summary>
        public bool CalcBestSize( float width )
        {
            TwitterMediaSize best = null;
            float delta = int.MaxValue;
            foreach ( var size in Sizes )
            {
                var newDelta = Mathf.Abs( width - size.Width );
                if ( best == null || newDelta < delta )
                {
                    best = size;
                    delta = newDelta;
                }
            }
            BestSize = best;
            return BestSize != null;
        }
    }
}
