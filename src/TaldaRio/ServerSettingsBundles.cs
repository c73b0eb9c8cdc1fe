/*
 * Declares the "bundles" settings group, which raises BundleGameSettingsChangedEvent. It also
 * declares the asset that packages that group, with property-name constants, bundle references and
 * two runtime-only flags.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Events;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    namespace Settings
    {   
        [Serializable]
        public class BundleGameConfig : SettingsGroup<BundleGameConfig, BundleGameSettingsChangedEvent>
        {
            public override string Name { get { return "bundles"; } }
        }

        public class BundleGameConfigAsset : ServerSettingsPackageAsset<BundleGameConfigAsset, BundleGameConfig>
        {
            public const string BUNDLE_CONFIG_PROP = "master_bundles";
            public const string BUNDLE_LOCAL_CONFIG_PROP = "local_master_bundles";

            public const string BUNDLE_PACKAGE_NAME = "bundles";

            public List<StringAssetRef> BundleRefs;
            
            /// <summary>
            /// NonSerialized, so the flag is not saved with the asset and starts false whenever the
            /// asset is loaded.
            /// </summary>
            [NonSerialized]
            public bool ForcePreinstalled;

            [NonSerialized]
            public bool IsResourceHash;
        }
    }
}
