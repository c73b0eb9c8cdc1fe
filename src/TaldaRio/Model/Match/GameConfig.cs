/*
 * Provides a read-only view of a match's configuration: the pairs and fast flags, the round count
 * and two room names. Each value is read from the data on every access, with false, 0 or an empty
 * string as the fallback.
 */
using TaldaRio;

namespace TaldaRio.Model.Match
{
    public class GameConfig : SFSObjectWrapper<GameConfig>
    {
        // CONSTRUCTOR
        public GameConfig(object obj) : base(obj)
        {
        }

        public bool Pairs
        {
            get
            {
                return GetBool("pairs", false);
            }
        }

        public bool Fast
        {
            get
            {
                return GetBool("fast", false);
            }
        }

        public int Rounds
        {
            get
            {
                // The round count is stored under the short key "ro" and falls back to 0.
                return GetInt("ro", 0);
            }
        }

        public string RoomName
        {
            get
            {
                return GetString("roomName", string.Empty);
            }
        }

        public string PrettyName
        {
            get
            {
                return GetString("prettyName", string.Empty);
            }
        }
    }
}
