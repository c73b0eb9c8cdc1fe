/*
 * Wraps a friend's server entry and exposes only its id, read with -1 as the default.
 */
namespace TaldaRio.Model.Friend
{
    public class Server : SFSObjectWrapper<Server>
    {
        public Server(object obj) : base(obj){ }
        public short Id { get { return GetShort("id", -1); } }
    }
}
