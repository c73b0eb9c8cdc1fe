namespace TaldaRio.Model.Profile
{
    /// <summary>
    /// The information requested of any player
    /// </summary>
    public class ProfileStats : SFSObjectWrapper<ProfileStats>
    {
        /// <summary>
        /// Amount and description of one requested stat.
        /// </summary>
        public int amount => GetInt("amount");
        public string description => GetString("description");

        public ProfileStats(object obj) : base(obj) { }
    }
}
