/*
 * A link inside a tweet. It is valid only when the expanded URL passes the .jpg or .png suffix
 * check. In status text it is replaced by its display form, and it offers the expanded URL as its
 * remote resource.
 */
using TaldaRio.Extensions;
using System;

namespace TaldaRio.Model.Twitter
{
    public class TwitterURLEntity : TwitterEntity<TwitterURLEntity>
    {
        public enum URLEntityType
        {
            Image,
            Unknown
        }

        public TwitterURLEntity.URLEntityType Type;

        public TwitterURLEntity( object obj ) : base( obj )
        {
        }

        public string Url
        {
            get { return GetString( "expandedURL", string.Empty ); }
        }

        public string DisplayUrl { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();

            if ( Url.EndsWith( new[] { ".jpg", ".png" }, StringComparison.InvariantCultureIgnoreCase ) )
            {
                Type = URLEntityType.Image;
            }
            else
            {
                Type = URLEntityType.Unknown;
            }

            var display = GetString( "displayURL", string.Empty );
            // The display text gets '...' appended when it differs from the expanded URL. Equal
            // values, including both empty, stay unchanged.
            DisplayUrl = display == Url ? display : $"{display}...";
        }

        public override string Replace( string original )
        {
            return string.IsNullOrEmpty( Text ) ? original : original.Replace( Text, DisplayUrl );
        }

        public override bool IsValid()
        {
            return base.IsValid() && Type == URLEntityType.Image;
        }

        public override string GetRemoteResource()
        {
            return Url;
        }
    }
}
