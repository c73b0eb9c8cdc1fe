using System;
using System.Collections;
using TaldaRio.Extensions;
using TaldaRio.REST;

namespace TaldaRio
{
    /// <summary>
    /// This class is responsible of the requests for Profile data.
    /// </summary>
    public static class ProfileApiRequests
    {
        /// <summary>
        /// Request all the basic data of a player
        /// </summary>
        /// <param name="Callback">Callback for success.</param>
        /// <param name="onError">Callback for error.</param>
        /// <param name="id">Id of the player</param>
        public static void GetProfileBasicData(Action<Model.Profile.ProfileBasicData> Callback, Action<string> onError, long id)
        {
            // Without a success callback no request is sent at all, and onError is not called
            // either.
            if (Callback == null)
            {
                return;
            }
            // The endpoint pairs the player id with the configured game id, e.g. id 42, game 7
            // gives "/user/42/extract/7".
            string endpoint = string.Format("/user/{0}/extract/{1}", id, BaseSettings<ProjectSettings>.GetInstance().GameSettings.Id);
            RESTClient.Get(endpoint, null, null, (RESTClientResponse response) => 
            {
                if (StringUtils.IsValid(response.GetError()))
                {
                    // Here the error string itself is forwarded, unlike the pack lookup, which
                    // forwards the result message.
                    onError.SafeInvoke(response.GetError());
                    return;
                }
                var data = response.GetResultHash();
                var result = SFSObjectWrapper<Model.Profile.ProfileBasicData>.CreateOrNull(data);
                Callback.Invoke(result);
            });
        }

        /// <summary>
        /// Get a list of stats
        /// </summary>
        /// <param name="Callback">Callback for success.</param>
        /// <param name="onError">Callback for error.</param>
        /// <param name="id">Id of the player</param>
        /// <param name="idVideogame">id of the current videogame</param>
        /// <param name="parameters">Optional parameters</param>
        public static void GetProfileStats(Action<ArrayList> Callback, Action<string> onError, long id, int idVideogame, string[] parameters)
        {
            // As with basic data, a null Callback skips the request entirely.
            if (Callback == null)
            {
                return;
            }
            string endpoint = string.Format("/user/stat?idUser={0}&idVideoGame={1}", id, idVideogame);
            // Each requested stat is added as a repeated "stats" query key; null or empty means no
            // filter.
            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    // Values are appended without URL encoding, e.g. {"wins","xp"} gives
                    // "&stats=wins&stats=xp".
                    endpoint += string.Format("&stats={0}", param);
                }
            }
            RESTClient.Get(endpoint, null, null, (RESTClientResponse response) =>
            {
                if (StringUtils.IsValid(response.GetError()))
                {
                    onError.SafeInvoke(response.GetError());
                    return;
                }
                // The cast gives null if the result is not an ArrayList, and null is passed on to
                // Callback.
                var data = response.GetResultArray() as ArrayList;
                Callback.Invoke(data);
            });
        }
    }
}
