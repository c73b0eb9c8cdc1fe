using UnityEngine;

namespace TaldaRio.Connection.Account
{
    /// <refdoc/>
    /// <summary>
    /// An online connection stat, similar to ConnectionStat.
    /// </summary>
    public class CheckUserExistsStat : ConnectionStat
    {
        /// <refdoc/>
        /// <summary>
        /// An online connection stat, similar to ConnectionStat.
        /// </summary>
        public CheckUserExistsStat()
        {
        }
    }

    /// <refdoc/>
    /// <summary>
    /// An online connection stat, similar to ConnectionStat, for updating the Facebook token.
    /// </summary>
    public class UpdateFacebookTokenStat : ConnectionStat
    {
        /// <refdoc/>
        /// <summary>
        /// An online connection stat, similar to ConnectionStat, for updating the Facebook token.
        /// </summary>
        public UpdateFacebookTokenStat()
        {
        }
    }
}
