using System;
using PriroVio;
using UnityEngine;

namespace TaldaRio
{
    public static class PhoneUtils
    {
        /// <summary>
        /// Asks the native plugin for the calling code of the device's country (e.g. "44"); the
        /// answer comes back as (error, countryCode), error null or empty on success.
        /// </summary>
        public static void GetUsersCountryCode(Action<string, string> callback)
        {
            short id = PSPluginController.AddCallback(result =>
                callback(result["error"] as string, Convert.ToString(result["countryCode"])));
            using (var unityWrapperClass = new AndroidJavaClass("unity.talsavik.com.psplugin.unity.PSUnityWrapper"))
            {
                unityWrapperClass.CallStatic("GetUsersCountryCode", id);
            }
        }
    }
}
