/*
 * One size variant of a tweet's media. Width, height and resize mode are read from the wrapped
 * object, plus a type label that starts as medium and is assigned later by the owning media entity
 * from the size's position.
 */
namespace TaldaRio.Model.Twitter
{
    public class TwitterMediaSize : SFSObjectWrapper<TwitterMediaSize>
    {
        public enum TwitterMediaSizeType
        {
            thumb,
            small,
            medium,
            large
        }

        public TwitterMediaSize( object obj ) : base( obj )
        {
            Type = TwitterMediaSizeType.medium;
        }

        public int Width
        {
            get { return GetInt( "width", 0 ); }
        }

        public int Height
        {
            get { return GetInt( "height", 0 ); }
        }

        public int Resize
        {
            get { return GetInt( "resize", 0 ); }
        }

        public float AspectRation
        {
            // Width over height, so 1200 by 800 gives 1.5; a zero or negative height yields 0
            // instead of dividing.
            get { return Height <= 0 ? 0f : (float) Width / Height; }
        }

        public TwitterMediaSizeType Type { get; private set; }

        public void SetType( TwitterMediaSizeType type )
        {
            Type = type;
        }
    }
}
