using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.REST;

namespace TaldaRio
{
    /// <summary>
    /// This class is responsible to Do the Http Requests for user packs.
    /// </summary>
    public static class PacksApiRequests
    {
        /// <summary>
        /// Request for a specific pack.
        /// </summary>
        /// <param name="packToRequestUId">The uid of the pack.</param>
        /// <param name="onSuccess">Callback for success.</param>
        /// <param name="onError">Callback for error.</param>
        public static void GetPackByUIdLegacy(string packToRequestUId, Action<string> onSuccess = null,
            Action<string> onError = null)
        {
            // The path embeds the platform label and game name, so the same pack UID resolves per
            // platform and per game.
            var requirement =
                $"payment/{ProjectSettings.GetPlatformLabel()}/{BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName}/pack/uid/{packToRequestUId}";
            // Both callbacks are optional here; the legacy response helper is handed them as they
            // are, including when they are null.
            RESTClient.Get(requirement, null, null, response => RESTClient.LegacyResponse(response, onSuccess, onError));
        }
        
        /// <summary>
        /// Request for a specific pack.
        /// </summary>
        /// <param name="packToRequestUId">The uid of the pack.</param>
        /// <param name="onSuccess">Callback for success.</param>
        /// <param name="onError">Callback for error.</param>
        public static void GetPackByUId(string packToRequestUId, Action<Hashtable> onSuccess, Action<string> onError)
        {
            var requirement =
                $"payment/{ProjectSettings.GetPlatformLabel()}/{BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName}/pack/uid/{packToRequestUId}";
            // Unlike the legacy variant, onSuccess is called directly, so callers must pass a
            // non-null delegate; onError may be null.
            RESTClient.Get(requirement, null, null, response =>
            {
                if (StringUtils.IsValid(response.GetError()))
                {
                    // On error the message comes from the result body, not from the error string
                    // that was tested.
                    onError.SafeInvoke(response.Result.Message);
                }
                else
                {
                    onSuccess(response.GetResultHash());
                }
            });
        }
        
        /// <summary>
        /// Request all packs based in the currency type.
        /// </summary>
        /// <param name="currency">The currency type. See CurrencyType.cs</param>
        /// <param name="onSuccess">Callback for success.</param>
        /// <param name="onError">Callback for error.</param>
        public static void GetCurrencyPacks(int currency, Action<string> onSuccess = null, Action<string> onError = null)
        {
            // The game name here comes from ProjectSettings.GetGameName rather than from the game
            // settings instance used for single-pack lookups.
            string requirement = $"payment/{ProjectSettings.GetPlatformLabel()}/{ProjectSettings.GetGameName()}/packs";

            // The currency type is sent as a string query parameter on the packs endpoint.
            var restParameters = new Dictionary<string, object> { { "currencyType", StringUtils.ToSafeString(currency) } };
            requirement = requirement.BuildURL(restParameters, false);

            RESTClient.Get(requirement, null, null, response => RESTClient.LegacyResponse(response, onSuccess, onError));
        }
        
        /// <summary>
        /// Request all packs by a list.
        /// </summary>
        /// <param name="listPacks">The list of the packs Ids.</param>
        /// <param name="onSuccess">Callback for success.</param>
        /// <param name="onError">Callback for error.</param>
        public static void GetCurrencyPacksById(List<string> listPacks, Action<ArrayList> onSuccess = null, Action<string> onError = null)
        {
            string requirement = $"payment/{ProjectSettings.GetPlatformLabel()}/{ProjectSettings.GetGameName()}/pack/";
            // The whole list is passed as one parameter value; how it is encoded in the URL is
            // left to BuildURL.
            var restParameters = new Dictionary<string, object> { { "currencyPacks", listPacks } };
            requirement = requirement.BuildURL(restParameters, false);

            RESTClient.Get(requirement, null, null, response => RESTClient.LegacyResponse(response, onSuccess, onError));
        }
    }
}
