/*
 * Asks the REST API which of the given filters apply to the current game name and platform label,
 * and reports the outcome through the callbacks.
 */
using TaldaRio.REST;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio {

    public static class UserFiltersApiRequest {
        public static void GetFilters(List<string> filtersToCheck, Action<ArrayList> onSuccess, Action<string> onError) {
            var apiPath = string.Format("/user/filter/check/{0}/{1}", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            // A null or empty list fails at once through onError, and no request is sent.
            if (filtersToCheck == null || filtersToCheck.Count < 1) {
                onError("No filters to check");
                return;
            }
            // E.g. ["vip", "new"] becomes "vip,new" as the filters query value.
            var filtersQueryString = string.Join(",", filtersToCheck.ToArray());
            var queryData = new Dictionary<string, object> {
                { "filters", filtersQueryString },
            };
            RESTClient.Get(apiPath, queryData, null, response => {
                // Error text accepted by StringUtils.IsValid sends the result message to onError;
                // otherwise onSuccess receives the result array.
                if (StringUtils.IsValid(response.GetError())) {
                    onError(response.Result.Message);
                    return;
                }
                onSuccess(response.GetResultArray());
            });
        }
    }
}
