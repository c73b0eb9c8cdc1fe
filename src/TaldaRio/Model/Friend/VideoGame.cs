/*
 * Wraps a friend's video game. Id defaults to -1, and FriendExtract compares it with the client's
 * game id.
 */
namespace TaldaRio.Model.Friend
{
    public class VideoGame : SFSObjectWrapper<VideoGame>
    {
        public VideoGame(object obj) : base(obj) { }
        public short Id { get { return GetShort("id", -1); } }

    }
}
