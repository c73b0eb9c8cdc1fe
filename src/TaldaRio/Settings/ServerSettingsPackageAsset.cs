/*
 * Abstract scriptable asset that bundles one settings group instance with a UseLocal switch and an
 * array of further assets of the same type.
 */
#region namespaces

using UnityEngine;

#endregion

namespace TaldaRio.Settings
{
    public abstract class ServerSettingsPackageAsset<TAsset, TSetting> : ScrtiptableAsset<TAsset>
        where TAsset : ServerSettingsPackageAsset<TAsset, TSetting>
        where TSetting : ISettingsGroup
    {
        [Tooltip("When set to TRUE a local JSON will be generated that the config system will then use instead of the downloaded one")]
        public bool UseLocal = false;

        [SerializeField]
        public TSetting Setting;

        [SerializeField]
        public TAsset[] NextAssets;
    }
}
