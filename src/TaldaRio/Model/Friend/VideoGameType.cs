/*
 * Wraps a video game type: Id defaults to -1, and GameName reads the "uid" key.
 */
namespace TaldaRio.Model.Friend
{
    public class VideoGameType : SFSObjectWrapper<VideoGameType>
    {
        public VideoGameType(object obj) : base(obj) { }
        public short Id { get { return GetShort("id", -1); } }
        public string GameName { get { return GetString("uid"); } }
    }
}
