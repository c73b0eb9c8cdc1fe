/*
 * Wraps a video game record that exposes only its id, read as a short with -1 when absent.
 */
using TaldaRio;

namespace TaldaRio
{
    public class VideoGame : SFSObjectWrapper<VideoGame>
    {
        // CONSTRUCTOR
        public VideoGame(object obj) : base(obj)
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
