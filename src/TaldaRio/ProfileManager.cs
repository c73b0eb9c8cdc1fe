using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Model.Profile;

namespace TaldaRio
{
    /// <summary>
    /// This class is responsible of the Profile Data of users
    /// </summary>
    public class ProfileManager : SingletonDefault<ProfileManager>
    {
        /// <summary>
        /// Request all the basic data of a player
        /// </summary>
        /// <param name="onSuccess">On success callback.</param>
        /// <param name="id">The id of the player</param>
        public void GetProfileBasicData(Action<ProfileBasicData> onSuccess, long id)
        {
            // Failures are only logged; the caller's onSuccess is never told about an error.
            Action<string> OnError = delegate (string e)
            {
                PSLog.E(CommonLogCategories.HTTP, true).Invoke(PSLog.Format("Error receiving basic profile data: {0}", new object[] { e }));
            };
            ProfileApiRequests.GetProfileBasicData(delegate (ProfileBasicData data)
            {
                onSuccess.SafeInvoke(data);
            }, OnError, id);
        }

        /// <summary>
        /// request a list of the given stats
        /// </summary>
        /// <param name="onSuccess">On success callback.</param>
        /// <param name="id">The id of the player</param>
        /// <param name="idVideogame">The videogame we are calling for</param>
        public void GetProfileStats(Action<List<ProfileStats>> onSuccess, long id, int idVideogame, string[] parameters = null)
        {
            Action<string> OnError = delegate (string obj)
            {
                // This message names basic profile data, although the failure happened while
                // loading stats.
                PSLog.E(CommonLogCategories.HTTP, true).Invoke(PSLog.Format("Error receiving basic profile data: {0}", new object[] { obj }));
            };
            ProfileApiRequests.GetProfileStats(delegate (ArrayList data)
            {
                // Converts each raw stats entry into a ProfileStats.
                var result = SFSObjectWrapper<ProfileStats>.CreateFromArray(data);
                onSuccess.SafeInvoke(result);
            }, OnError, id, idVideogame, parameters);
        }
    }
}
