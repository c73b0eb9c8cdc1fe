/*
 * Loads the master bundle lists for the current build type from server data and lets a locally
 * bundled config replace the local_master_bundles entry. It then keeps one merged list, which the
 * static MasterBundles getter exposes. That list holds entries only after Deserailize has run, and
 * each run rebuilds it from scratch.
 */
using TaldaRio.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Settings {
    [Name("bundles")]
    [Setting(false)]
    public class BundleServerSettings : SettingsGroup<BundleServerSettings, BundleSettingsChangedEvent> {
        [HashableField("master_bundles", null, "MasterBundles")]
        private MasterBundleHash[] masterBundles;

        [HashableField("local_master_bundles", null, "LocalMasterBundles")]
        private MasterBundleHash[] localMasterBundles;

        private List<MasterBundleHash> cachedMasterBundles = new List<MasterBundleHash>();

        public BundleServerSettings() { }

        public static List<MasterBundleHash> MasterBundles
        {
            // Returns the live list object of Instance, not a copy, so a caller that edits it
            // changes what every other caller sees.
            get { return Instance.cachedMasterBundles; }
        }

        public override void Deserailize(Hashtable hash) {
            Hashtable common = hash;
            // Moves into the sub-table named after the lowercased build type, e.g. Develop becomes
            // "develop"; the full table is passed as the fallback argument of GetHash.
            hash = common.GetHash(ProjectSettings.GetBuildType().ToString().ToLowerInvariant(), hash);

            Hashtable bundleConfig = SettingsConstants.LoadHashFromResources<BundleGameConfig>();
            // Each step turns null as soon as a level is missing, so a missing resource, name key
            // or build key leaves the server hash untouched.
            bundleConfig = bundleConfig == null ? null : bundleConfig.GetHash(Name, null);
            bundleConfig = bundleConfig == null ? null : bundleConfig.GetHash(ProjectSettings.GetBuildType().ToString().ToLowerInvariant(), null);
            if (bundleConfig != null && bundleConfig.ContainsKey("local_master_bundles")) {
                hash["local_master_bundles"] = bundleConfig["local_master_bundles"];
            }

            // base class deserialization
            base.Deserailize(hash);

            // cache bundles
            cachedMasterBundles.Clear();
            // Local bundles come first in the list; masterBundles are then appended through
            // AddUniqueRange, and MasterBundleHash compares equal by name.
            if (localMasterBundles != null) {
                cachedMasterBundles.AddRange(localMasterBundles);
            }
            cachedMasterBundles.AddUniqueRange(masterBundles);
        }
    }
}
