using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.REST;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// The device's ids: the hardware one, the advertising one and the TalsaVik device id, a
    /// number the game server hands out per device ("device/{game}/{platform}" answers
    /// {"idDevice": ...}). The TalsaVik id is kept in the player prefs once known.
    /// </summary>
    public class DeviceIdentification : Singleton<DeviceIdentification, SingletonNoFeatures>
    {
        private const string DEVICE_ID_PREF = "talsavik.device_id";

        public static string DeviceId
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }

        public static string AdvertisingId
        {
            get { return PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FindAdvertisingId(); }
        }

        /// <summary>
        /// The TalsaVik device id, or null while the server has not given one.
        /// </summary>
        public static string TalsaVikDeviceId
        {
            get { return PlayerPrefs.HasKey(DEVICE_ID_PREF) ? PlayerPrefs.GetString(DEVICE_ID_PREF) : null; }
        }

        public string GetTalsaVikDeviceId()
        {
            return TalsaVikDeviceId;
        }

        /// <summary>
        /// Calls back with the TalsaVik device id, asking the server for one first if needed;
        /// null or empty when the server could not be reached.
        /// </summary>
        public void WithTalsaVikDeviceId(Action<string> callback)
        {
            if (TalsaVikDeviceId.IsValid())
            {
                callback(TalsaVikDeviceId);
                return;
            }
            var args = new Dictionary<string, object> { { "deviceId", DeviceId } };
            RESTClient.Get(DevicePath(), args, null, response => RESTClient.LegacyResponse(response, (Hashtable result) =>
            {
                string id = Convert.ToString(result.Get<object>("idDevice"));
                if (id.IsValid())
                {
                    PlayerPrefs.SetString(DEVICE_ID_PREF, id);
                    PlayerPrefs.Save();
                }
                callback(id);
            }, error => callback(null)));
        }

        /// <summary>
        /// Tells the server another id of this device (e.g. "appsflyer"); true when it took it.
        /// </summary>
        public void SetTalsaVikIdentifier(string key, string value, Action<bool> callback)
        {
            WithTalsaVikDeviceId(id =>
            {
                if (!id.IsValid())
                {
                    callback(false);
                    return;
                }
                var args = new Dictionary<string, object> { { "idDevice", id }, { "key", key }, { "value", value } };
                RESTClient.Post(DevicePath() + "/identifier", args, null, null, response => callback(response.IsSuccess));
            });
        }

        /// <summary>
        /// Forgets the TalsaVik device id (a new one is asked for next time).
        /// </summary>
        public static void ClearSavedData()
        {
            PlayerPrefs.DeleteKey(DEVICE_ID_PREF);
            PlayerPrefs.Save();
        }

        public void ClearData()
        {
            ClearSavedData();
        }

        private static string DevicePath()
        {
            return "device/{0}/{1}".Fmt(ProjectSettings.GetGameName(), ProjectSettings.GetPlatformLabel());
        }
    }
}
