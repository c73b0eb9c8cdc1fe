/*
 * Wraps a user record that exposes its id, 0 when absent, and its nickname, empty when absent;
 * both are read from the data on every access.
 */
using TaldaRio;

namespace TaldaRio
{
    public class User : SFSObjectWrapper<User>
    {
        // CONSTRUCTOR
        public User(object obj) : base(obj)
        {
        }

        public int Id
        {
            get
            {
                return GetInt("id", 0);
            }
        }

        public string Nickname
        {
            get
            {
                return GetString("nickname", string.Empty);
            }
        }
    }
}
