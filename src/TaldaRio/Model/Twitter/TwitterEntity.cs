/*
 * Base for tweet entities read from an SFS object. Each entity exposes its matched text and span.
 * By default it strips every occurrence of that text from a status, counts as valid when the text
 * is non-empty, and offers no remote resource.
 */
namespace TaldaRio.Model.Twitter
{
    public abstract class TwitterEntity<T> : SFSObjectWrapper<T>, ITwitterEntity where T : TwitterEntity<T>
    {
        public TwitterEntity( object obj ) : base( obj )
        {
        }

        public string Text
        {
            get { return GetString( "text", string.Empty ); }
        }

        public int Start
        {
            get { return GetInt( "start", 0 ); }
        }

        public int End
        {
            get { return GetInt( "end", 0 ); }
        }

        public virtual string Replace( string original )
        {
            return string.IsNullOrEmpty( Text ) ? original : original.Replace( Text, string.Empty );
        }

        public virtual bool IsValid()
        {
            return !string.IsNullOrEmpty( Text );
        }

        public virtual string GetRemoteResource()
        {
            return string.Empty;
        }
    }
}
