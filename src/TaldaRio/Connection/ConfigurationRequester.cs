/*
 * Fetches the game's server configuration over HTTP and reports either a parsed configuration or a
 * failure. A lastServer hint is added in two cases: when a valid last host is known, either passed
 * in or read from prefs, or else when a cached configuration is at most one hour old. Transport
 * errors reach onError with null, while a parsed maintenance result reaches onError with that
 * value, so callers can tell the two apart.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Connection;
using TaldaRio.Extensions;

namespace TaldaRio.Connection
{
    public class ConfigurationRequester
    {
        private const CommonLogCategories LOG_CATEGORY
            = CommonLogCategories.Connection;

        public static void RequestConfiguration(
            System.Action<TalsavikConfiguration> onSuccess,
            System.Action<TalsavikConfiguration.Maintenance?> onError,
            HostItem host = null
        ) {
            var url = string.Format(
                "{0}/facebook/game/{1}/sfsConfig.xml",
                ProjectSettings.GetGameHost(), ProjectSettings.GetGameName()
            );

            var queryParams = new System.Collections.Generic.Dictionary<string, object>()
            {
                { "device", BaseAuthentication.ExtraParams.Device },
                { "gameVersion", ProjectSettings.GetGameVersion().ToString() }
            };

            // Without an explicit host, the last host stored under the ps.connection.lasthost pref
            // is used, with an empty table as the fallback.
            if (host == null) host = HostItem.CreateOrNull(Prefs.Get("ps.connection.lasthost", new System.Collections.Hashtable()));
            if (host.IsValid) {
                queryParams.Add("lastServer", string.Format("{0}:{1}", host.Host, host.Port));
            } else {
                // Fallback hint: the cached host counts only if its timestamp, in Unix
                // milliseconds, is within the last hour. For example, a cache saved 59 minutes ago
                // adds lastServer, and one saved 61 minutes ago adds nothing.
                var cachedConfig = TalsavikConfiguration.LoadCache();
                if (cachedConfig != null) {
                    var cacheTimestamp = cachedConfig.Timestamp.DateTimeFromUnixTimestampMilliseconds();
                    if ((DateTime.UtcNow - cacheTimestamp).TotalHours <= 1) {
                        queryParams.Add("lastServer", string.Format("{0}:{1}", cachedConfig.Host, cachedConfig.Port));
                    }
                }
            }

            url = url.BuildURL(queryParams);

            PSLog.L(CommonLogCategories.Connection, true).Invoke(
                PSLog.Format(CommonLogCategories.Connection, "Requesting configuration at {0}", url));

            HTTPClient.GetStatic(url, response => {
                if (response.HasError) {
                    PSLog.W(CommonLogCategories.Connection, true).Invoke(
                        PSLog.Format(CommonLogCategories.Connection, "Configuration error: {0}", response.DisplayError));

                    // Null marks a transport failure, as opposed to a maintenance value produced
                    // by parsing.
                    onError(null);
                } else {
                    // Parse yields either a maintenance value, routed to onError, or a
                    // configuration, routed to onSuccess.
                    TalsavikConfiguration.Parse(response).Match(
                        maintenance => {
                            PSLog.W(CommonLogCategories.Connection, true).Invoke(
                                PSLog.Format(CommonLogCategories.Connection, "Configuration error: {0}", MaintenanceExt.DebugText(maintenance)));
                            
                            onError(maintenance);
                        },
                        configuration => {
                            PSLog.L(CommonLogCategories.Connection, true).Invoke(
                                PSLog.Format(CommonLogCategories.Connection, "Configuration ok"));

                            onSuccess(configuration);
                        }
                    );
                }
            }, 30f);
        }
    }
}
