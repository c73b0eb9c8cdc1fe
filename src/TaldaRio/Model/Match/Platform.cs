/*
 * Wraps a platform record that exposes only its id, read as a short with -1 when absent.
 */
using TaldaRio;

namespace TaldaRio.Model.Match
{
    public class Platform : SFSObjectWrapper<Platform>
    {
        // CONSTRUCTOR
        public Platform(object obj) : base(obj)
        {
        }

        public short Id
        {
            get
            {
                return GetShort("id", -1);
            }
        }
    }
}
