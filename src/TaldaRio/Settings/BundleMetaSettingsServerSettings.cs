/*
 * Stores bundle GUID and version records in two arrays inside a settings group named bundle_meta:
 * one array for release builds and one for develop builds. SetMetas and GetMetas choose the array
 * from ProjectSettings.GetBuildType() at call time, so the same calls read and write different
 * data depending on the build. BundleMeta is the record type, and its GUID and Version have public
 * setters.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Settings {

    public class BundleMetaSettingsChangedEvent : BaseSettingsChangedEvent<BundleMetaSettings> {
        public BundleMetaSettingsChangedEvent(string name, BundleMetaSettings value) : base(name, value) {
        }
    }

    [System.Serializable]
    [Name("bundle_meta")]
    [Setting(false)]
    public class BundleMetaSettings : SettingsGroup<BundleMetaSettings, BundleMetaSettingsChangedEvent> {
        [HashableField("bundlesRelease", null, "BundlesRelease")]
        [SerializeField]
        private BundleMeta[] bundlesRelease;

        [HashableField("bundlesDevelop", null, "BundlesDevelop")]
        [SerializeField]
        private BundleMeta[] bundlesDevelop;

        public BundleMetaSettings() {

        }

        public BundleMeta[] BundlesRelease {
            get { return bundlesRelease; }
        }

        public BundleMeta[] BundlesDevelop {
            get { return bundlesDevelop; }
        }

        
        /// <summary>
        /// Replaces the whole array reference for the current build type, and any other build type
        /// leaves both arrays untouched; e.g. in a Develop build, SetMetas(x) followed by
        /// GetMetas() returns x while BundlesRelease stays as it was.
        /// </summary>
        public void SetMetas(BundleMeta[] metas) {
            switch (ProjectSettings.GetBuildType()) {
            case GameController.BuildType.Develop:
                bundlesDevelop = metas;
                break;
            case GameController.BuildType.Release:
                bundlesRelease = metas;
                break;
            }
        }
        /// <summary>
        /// Build types other than Develop and Release get null, and so does a build whose array was
        /// never set, so callers must handle a null result.
        /// </summary>
        public BundleMeta[] GetMetas() {
            switch (ProjectSettings.GetBuildType()) {
            case GameController.BuildType.Develop:
                return bundlesDevelop;
            case GameController.BuildType.Release:
                return bundlesRelease;
            default:
                return null;
            }
        }
    }

    [System.Serializable]
    public class BundleMeta : Hashable {
        [HashableField("guid", null, "GUID")]
        [SerializeField]
        private string guid;

        [HashableField("version", 0, "Version")]
        [SerializeField]
        private int version;

        public BundleMeta() { }

        /// <summary>
        /// Stores the given reference and number as they are, with no check for a null guid.
        /// </summary>
        public BundleMeta(string guid, int version) {
            this.guid = guid;
            this.version = version;
        }

        public string GUID {
            get { return guid; }
            set { guid = value; }
        }

        public int Version {
            get { return version; }
            set { version = value; }
        }
    }
}
