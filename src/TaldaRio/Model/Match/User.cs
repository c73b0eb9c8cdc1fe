using TaldaRio;

namespace TaldaRio.Model.Match
{
    /// <summary>
    /// Player reference inside a match record; it is separate from TaldaRio.User.
    /// </summary>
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
