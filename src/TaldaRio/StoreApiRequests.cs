/*
 * Sends the store's REST calls. Each builds its path from the configured game name and the
 * platform label, then routes the response to caller callbacks. Methods taking Action<string>
 * callbacks pass the response through RESTClient.LegacyResponse. The Hashtable methods check
 * GetError themselves: on an error they call onError with the result message and return, and
 * otherwise they hand the parsed result hash to onSuccess.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.REST;

namespace TaldaRio
{
    public static class StoreApiRequests
    {
        /// <summary>
        /// Targets the same endpoint as GetEquipmentTypeSummary but hands the response to
        /// RESTClient.LegacyResponse, which is given the string callbacks.
        /// </summary>
        public static void GetEquipmentTypeSummaryLegacy(Action<string> onSuccess, Action<string> onError, string equipmentTypes = "")
        {
            var parameters = new Dictionary<string, object>();
            // The filter is sent only when non-empty, so the default "" requests the summary
            // without an equipmentTypes parameter.
            if (!String.IsNullOrEmpty(equipmentTypes))
                parameters.Add("equipmentTypes", equipmentTypes);
            
            string api = string.Format("/game/{0}/{1}/equipmentTypeSummary", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            RESTClient.Get(api, parameters, null,
                delegate(RESTClientResponse response) { RESTClient.LegacyResponse(response, onSuccess, onError); });
        }
		public static void GetEquipmentTypeSummary(Action<Hashtable> onSuccess, Action<string> onError, string equipmentTypes = "")
        {
            var parameters = new Dictionary<string, object>();
            if (!String.IsNullOrEmpty(equipmentTypes))
                parameters.Add("equipmentTypes", equipmentTypes);
            
            string api = string.Format("/game/{0}/{1}/equipmentTypeSummary", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            RESTClient.Get(api, parameters, null,
                delegate(RESTClientResponse response)
                {
                    // The early return ensures onSuccess is not called for a response that carries
                    // an error.
                    if (response.GetError().IsValid())
                    {
                        onError(response.Result.Message);
                        return;
                    }
                    onSuccess(response.GetResultHash());
                });
        }

        public static void GetCollections(Action<Hashtable> onSuccess, Action<string> onError)
        {
            string api = string.Format("/game/{0}/{1}/collections", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            // No query parameters are sent. The path alone identifies the game and platform.
            RESTClient.Get(api, null, null,
                delegate(RESTClientResponse response)
                {
                    if (response.GetError().IsValid())
                    {
                        onError(response.Result.Message);
                        return;
                    }
                    onSuccess(response.GetResultHash());
                });
        }
        
        public static void GetInventory(Action<Hashtable> onSuccess, Action<string> onError)
        {
            string api = string.Format("/game/{0}/{1}/inventory", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            RESTClient.Get(api, null, null,
                delegate(RESTClientResponse response)
                {
                    if (response.GetError().IsValid())
                    {
                        onError(response.Result.Message);
                        return;
                    }
                    onSuccess(response.GetResultHash());
                });
        }

        public static void GetItemById(int itemId, Action<Hashtable> onSuccess, Action<string> onError)
        {
            var parameters = new Dictionary<string, object>();

            // The item id goes into the path rather than the parameters, so the empty dictionary
            // adds nothing.
            string api = string.Format("/game/{0}/{1}/item/{2}", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), itemId);
            RESTClient.Get(api, parameters, null,
                delegate(RESTClientResponse response)
                {
                    if (response.GetError().IsValid())
                    {
                        onError(response.Result.Message);
                        return;
                    }
                    onSuccess(response.GetResultHash());
                });
        }

        public static void PostBuyItem(Action<string> onSuccess, Action<string> onError, int idItem = 0, string currencyType = "", long idReceiverGift = 0, string messageGift = "")
        {
            var parameters = new Dictionary<string, object>();
            // Each optional field is added only when it carries a value: a non-empty currency, a
            // receiver id above zero, or a non-empty message. A receiver id of 0 is left out of
            // the parameters.
            if(!String.IsNullOrEmpty(currencyType))
                parameters.Add("currencyType", currencyType);
            if (idReceiverGift > 0)
                parameters.Add("idReceiverGift", idReceiverGift.ToSafeString());
            if(!String.IsNullOrEmpty(messageGift))
                parameters.Add("messageGift", messageGift);
            
            // idItem defaults to 0, and that value still goes into the path when the caller omits
            // it.
            string api = string.Format("/game/{0}/{1}/item/{2}/buy", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), idItem);
            RESTClient.Post(api, parameters, null, null, 
                delegate(RESTClientResponse response) { RESTClient.LegacyResponse(response, onSuccess, onError); });
        }

        public static void PostUseItem(Action<string> onSuccess, Action<string> onError, long idInventoryItem)
        {
            // The inventory entry id, not the store item id, selects the entry to use.
            string api = string.Format("/game/{0}/{1}/inventory/{2}/use", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), idInventoryItem);
            RESTClient.Post(api, null, null, null, 
                delegate(RESTClientResponse response) { RESTClient.LegacyResponse(response, onSuccess, onError); });
        }

        public static void PostUnUseItem(Action<string> onSuccess, Action<string> onError, long idInventoryItem)
        {
            // Mirrors PostUseItem, with the "unUse" path segment in place of "use".
            string api = string.Format("/game/{0}/{1}/inventory/{2}/unUse", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), idInventoryItem);
            RESTClient.Post(api, null, null, null, 
                delegate(RESTClientResponse response) { RESTClient.LegacyResponse(response, onSuccess, onError); });
        }
    }
}
