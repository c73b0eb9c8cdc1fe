/*
 * Settings definition for the server.config section that fetches every registered server settings
 * group in one HTTP call to the game host's globalProperties endpoint. InitializeSettings
 * registers the game's own group and a fixed set of shared groups. StartSync then downloads, gives
 * each group its named part of the response, stores a checksum of the response text in the
 * metadata and saves to the device. The stored checksum goes back on the next request, and a reply
 * whose status contains 304 leaves the settings as they are.
 */
#region namespaces

using System;
using System.Collections;
using TaldaRio.Analytics.Settings;
using TaldaRio.Extensions;
using TaldaRio.Guest.Settings;
using UnityEngine;

#endregion

namespace TaldaRio.Settings
{
    public class ServerSettingsDefinition<TGameSettings, TGameSettingsEvent> : SettingsDefinition<ServerSettingsMetaData>
        where TGameSettings : IGameServerSettings
        where TGameSettingsEvent : BaseSettingsChangedEvent<TGameSettings>
    {
        #region Consts
        /// <summary>
        /// Changing this value makes StartSync clear every stored checksum, which forces a full
        /// download.
        /// </summary>
        public const int META_DATA_VERSION = 1;
        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.GlobalProperties;
        private const string SECTION_NAME = "server.config";
        #endregion

        #region Properties
        public override string SectionName
        {
            get { return SECTION_NAME; }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The success flag is false on any transport or parsing error, modified is false for a 304
        /// reply, and response is null on failure.
        /// </summary>
        private delegate void DownloadHandler(bool success, bool modified, HTTPClient.ResponseData? response);
        #endregion

        protected override void StartSync(SyncSettingsState syncState, System.Action<SyncSettingsState, bool> onFinished)
        {
            // Metadata saved with another version has its checksum emptied, so the next request
            // carries no checksum parameter.
            foreach (var pair in metaDatas)
            {
                if (pair.Value.Version != META_DATA_VERSION)
                {
                    pair.Value.Checksum = string.Empty;
                    pair.Value.Version = META_DATA_VERSION;
                }
            }

            // Get all settings in one call

            DownloadPropertyList((success, modified, response) =>
            {
                // A failed download reports failure and leaves the settings and checksum
                // untouched.
                if (!success)
                {
                    onFinished(syncState, false);
                    return;
                }

                // An unmodified reply counts as success, with nothing to apply.
                if (!modified)
                {
                    onFinished(syncState, true);
                    return;
                }

                try
                {
                    // A null or empty result hash skips deserializing, the checksum update and the
                    // save, but still reports success.
                    var hashTable = response == null ? null : response.Value.GetResultHash();
                    if (hashTable != null && hashTable.Count > 0)
                    {
                        foreach (var pair in settings)
                        {
                            // Each group reads the sub-hash stored under its Name; a missing key
                            // gives it an empty Hashtable rather than null.
                            pair.Value.Deserailize(hashTable.GetHash(pair.Value.Name, new Hashtable()));
                        }

                        foreach (var pair in metaDatas)
                        {
                            // Every metadata entry gets the same checksum, which is the
                            // GenerateSHA1 result of the raw response text.
                            pair.Value.Checksum = response.Value.GetResultString().GenerateSHA1();
                        }

                        // The save runs only after the groups and checksums are updated, so an
                        // exception above skips it and reports failure.
                        SaveDeviceSettings(true, null);
                    }

                    onFinished(syncState, true);
                }
                catch (Exception e)
                {
                    CommonLogCategories.GlobalProperties.E(true)(PSLog.Format("Exception parsing response: {0}", e));
                    onFinished(syncState, false);
                }
            });
        }

        #region Settings

        /// <summary>
        /// The base registrations run first, then the game's own group type, then the shared
        /// groups.
        /// </summary>
        protected override void InitializeSettings()
        {
            base.InitializeSettings();

            RegisterSettingsGroup<TGameSettings>();

            RegisterSettingsGroup<AnalyticsServerSettings>();
            RegisterSettingsGroup<CampaignsServerSettings>();
            RegisterSettingsGroup<PaymentsServerSettings>();
            RegisterSettingsGroup<MenuMetroServerSettings>();

            RegisterSettingsGroup<BundleServerSettings>();

            RegisterSettingsGroup<GameModesSettings>();

            RegisterSettingsGroup<GuestLoginSettings>();

            RegisterSettingsGroup<ThemeSettings>();
            RegisterSettingsGroup<RoomBundleSettings>();
        }

        /// <summary>
        /// Records the URL, and later the raw response text, on GameController, then turns the HTTP
        /// result into a DownloadHandler call.
        /// </summary>
        private void DownloadPropertyList(DownloadHandler Handler)
        {
            var url = GetPropertiesUrl();
            GameController.Instance.ServerSettingsLastUsedUrl = url;
            CommonLogCategories.GlobalProperties.L(true)(CommonLogCategories.GlobalProperties.Format("url: {0}", url));
            HTTPClient.GetStatic(url, (HTTPClient.ResponseData response) =>
            {
                if (response.HasError)
                {
                    CommonLogCategories.GlobalProperties.E(true)(CommonLogCategories.GlobalProperties.Format("HTTP error receiving server properties: {0}", response.Error));
                    Handler(false, false, null);
                }
                else
                {
                    try
                    {
                        // modified is true only when a status header exists and does not contain
                        // 304, so a reply with no status header reads as unmodified.
                        var isModified = response.Headers.ContainsKey("status") && !response.Headers["status"].Contains("304");
                        CommonLogCategories.GlobalProperties.L(true)(CommonLogCategories.GlobalProperties.Format("Received properties: {0}", isModified ? response.GetResultString() : "<unmodified>"));
                        GameController.Instance.ServerSettingsLastReceivedProperties = response.GetResultString();
                        Handler(true, isModified, response);
                    }
                    catch (Exception e)
                    {
                        CommonLogCategories.GlobalProperties.E(true)(CommonLogCategories.GlobalProperties.Format("Error parsing server properties: {0}", e.Message));
                        Handler(false, false, null);
                    }
                }
            }, 30f);
        }
        #endregion

        #region URL

        /// <summary>
        /// Returns the checksum of the first metadata entry that the loop reaches. With no entries
        /// it throws, so there must be exactly one metadata bucket.
        /// </summary>
        private string GetCheckSum()
        {
            foreach (var pair in metaDatas)
            {
                return pair.Value.Checksum;
            }

            throw new Exception("Invalid metaData! We only support a single bucket for our Global Properties!");
        }

        private string GetPropertiesUrl()
        {
            return GetPropertiesUrl(ProjectSettings.GetGameHost(), ProjectSettings.GetGameName(), ProjectSettings.GetPlatformLabel(), GetCheckSum(), ProjectSettings.GetGameVersion());
        }

        /// <summary>
        /// Example: host h, device d, game g, version 12 and checksum c give
        /// h/api/globalProperties, with category=unity, subcategory=d, gameName=g, gameVersion=12
        /// and checksum=c passed to BuildURL. An empty checksum drops its parameter.
        /// </summary>
        private string GetPropertiesUrl(string host, string game, string device, string checksum, int gameVersion)
        {
            var url = string.Format("{0}/api/globalProperties", host);
            var dictionary = new System.Collections.Generic.Dictionary<string, object>
            {
                {"category", "unity"},
                {"subcategory", device},
                {"gameName", game},
                {"gameVersion", gameVersion.ToString()}
            };
            if (!string.IsNullOrEmpty(checksum))
            {
                dictionary.Add("checksum", checksum);
            }

            url = url.BuildURL(dictionary, false);
            return url;
        }

        #endregion
    }
}
