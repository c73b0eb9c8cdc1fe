/*
 * Builds mission endpoint paths under /missions/{game name}/{platform label}/ and posts them
 * through RESTClient, turning each response into one of two callbacks. Every method handles the
 * response the same way. A non-empty error string sends response.Result.Message to onError.
 * Otherwise the parsed result Hashtable goes to onSuccess.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TaldaRio.Extensions;
using TaldaRio.REST;

namespace TaldaRio {
	public static class MissionsApiRequest {
        #region Missions

        /// <summary>
        /// decisionPoint becomes the last path segment, e.g. ".../decisionPoint/DEFAULT", and
        /// clientData is serialised to JSON as the body.
        /// </summary>
        public static void RequestMissions(string decisionPoint, Hashtable clientData, Action<Hashtable> onSuccess, Action<string> onError) {
            var url = string.Format("/missions/{0}/{1}/decisionPoint/{2}", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), decisionPoint);
            var jsonBody = clientData.ToJSONString();
            RESTClient.Post(url, null, jsonBody, null, (response) => {
                if (StringUtils.IsValid(response.GetError())) {
                    onError(response.Result.Message);
                } else {
                    onSuccess(response.GetResultHash());
                }
            });
        }

        #endregion

        #region User Missions

        /// <summary>
        /// expected is appended to the path as the outcome word; e.g. mission 12 with "COMPLETED"
        /// posts to ".../status/12/COMPLETED". questsProgressionJson is logged and then sent as the
        /// body unchanged.
        /// </summary>
        public static void UpdateMissionStatus(int missionId, string expected, string questsProgressionJson, Action<Hashtable> onSuccess, Action<string> onError) {
            var url = string.Format("/missions/{0}/{1}/status/{2}/{3}", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), missionId, expected);
            var empty = new Dictionary<string, object>();

            PSLog.L(CommonLogCategories.Missions).Invoke(PSLog.Format("UpdateMissionStatus --> Progression-json: {0}", questsProgressionJson));
            RESTClient.Post(url, empty, questsProgressionJson, null, (response) => {
                if (StringUtils.IsValid(response.GetError())) {
                    onError(response.Result.Message);
                } else {
                    onSuccess(response.GetResultHash());
                }
            });
        }

        /// <summary>
        /// Sends no body; only the mission id in the path identifies the mission to collect.
        /// </summary>
        public static void PostCollectMission(int missionId, Action<Hashtable> onSuccess, Action<string> onError) {
            var url = string.Format("/missions/{0}/{1}/collect/{2}/", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), missionId);
            RESTClient.Post(url, null, null, null, (response) => {
                if (StringUtils.IsValid(response.GetError())) {
                    onError(response.Result.Message);
                } else {
                    onSuccess(response.GetResultHash());
                }
            });
        }

        /// <summary>
        /// As with collect, the path ends with the id and a trailing slash, but here clientData is
        /// attached as the JSON body.
        /// </summary>
        public static void PostCancelMission(int missionId, Hashtable clientData, Action<Hashtable> onSuccess, Action<string> onError) {
            var url = string.Format("/missions/{0}/{1}/cancel/{2}/", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), missionId);
            var jsonBody = clientData.ToJSONString();
            RESTClient.Post(url, null, jsonBody, null, (response) => {
                if (StringUtils.IsValid(response.GetError())) {
                    onError(response.Result.Message);
                } else {
                    onSuccess(response.GetResultHash());
                }
            });
        }

        #endregion
    }
}
