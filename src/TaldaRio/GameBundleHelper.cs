/*
 * Static helpers that tie bundle settings to runtime bundle configs and travel configs. Master
 * bundles are looked up by name in BundleServerSettings, ignoring case. Rooms and scenes are
 * looked up through RoomBundleSettings. The travel helpers add each listed master bundle and then
 * set the loading bundle. The path and ref-type helpers choose between a Resources-style path and
 * a bundle reference, depending on whether the room uses bundles.
 */
using TaldaRio.Extensions;
using TaldaRio.Settings;

namespace TaldaRio
{
    public static class GameBundleHelper
    {
        /// <summary>
        /// Passes the first matching hash, or null when no name matches, to CreateOrNull.
        /// </summary>
        public static AssetBundleManager.MasterBundleConfig GetMasterBundle(string masterBundle)
        {
            return AssetBundleManager.MasterBundleConfig.CreateOrNull(FindMasterBundleWithName(masterBundle));
        }

        /// <summary>
        /// Same scan as FindMasterBundleWithName, reduced to a yes or no.
        /// </summary>
        public static bool HasMasterBundle(string masterBundle)
        {
            foreach (var masterBundleHash in BundleServerSettings.MasterBundles)
            {
                if (masterBundleHash.BundleName.EqualsIgnoreCase(masterBundle))
                {
                    return true;
                }
            }

            return false;
        }

        private static MasterBundleHash FindMasterBundleWithName(string masterBundle)
        {
            foreach (var masterBundleHash in BundleServerSettings.MasterBundles)
            {
                if (masterBundleHash.BundleName.EqualsIgnoreCase(masterBundle))
                {
                    return masterBundleHash;
                }
            }

            return null;
        }

        /// <summary>
        /// Unknown rooms count as not using bundles.
        /// </summary>
        public static bool RoomHasBundles(string roomName)
        {
            var roomDefinition = RoomBundleSettings.GetRoomByName(roomName);
            return roomDefinition != null && roomDefinition.UsesBundles;
        }

        /// <summary>
        /// If the scene is unknown, travelConfig is left untouched. Otherwise each listed name goes
        /// through GetMasterBundle, and the loading bundle is set even when its name matches
        /// nothing.
        /// </summary>
        public static void AddBundlesFromSceneSettings(Traveler.TravelConfig travelConfig)
        {
            SceneBundleDefinition sceneSettings = RoomBundleSettings.GetSceneByName(travelConfig.SceneName);
            if (sceneSettings != null)
            {
                if (sceneSettings.SceneBundleNames != null)
                {
                    foreach (var masterBundleName in sceneSettings.SceneBundleNames)
                    {
                        travelConfig.AddMasterBundle(GameBundleHelper.GetMasterBundle(masterBundleName));
                    }
                }

                travelConfig.SetLoadingBundle(GameBundleHelper.GetMasterBundle(sceneSettings.LoadingBundleName));
            }
        }

        /// <summary>
        /// Same pattern as AddBundlesFromSceneSettings, keyed by room name instead of scene name.
        /// </summary>
        public static void AddBundlesFromRoomSettings(string roomName, Traveler.TravelConfig travelConfig)
        {
            RoomBundleDefinition roomSettings = RoomBundleSettings.GetRoomByName(roomName);
            if (roomSettings != null)
            {
                if (roomSettings.RoomBundleNames != null)
                {
                    foreach (var masterBundleName in roomSettings.RoomBundleNames)
                    {
                        travelConfig.AddMasterBundle(GameBundleHelper.GetMasterBundle(masterBundleName));
                    }
                }

                travelConfig.SetLoadingBundle(GameBundleHelper.GetMasterBundle(roomSettings.LoadingBundleName));
            }
        }

        /// <summary>
        /// For room "Beach" without bundles and resource "Shop" this gives
        /// "Prefabs/Widgets/Beach/Shop". For a bundle room it returns "Shop" unchanged.
        /// </summary>
        public static string GenerateResourcePath(string resource, string roomName)
        {
            return !RoomHasBundles(roomName) ? "Prefabs/Widgets/{0}/{1}".Fmt(roomName, resource) : resource;
        }

        public static StringAssetRefType ValidateRefType(StringAssetRefType refType, string roomName)
        {
            // Bundle rooms always get StringAssetRefType.Bundles. Other rooms keep the ref type
            // passed in.
            return !RoomHasBundles(roomName) ? refType : StringAssetRefType.Bundles;
        }
    }
}
