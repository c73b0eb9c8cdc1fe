/*
 * Describes master bundles as Hashable data: each MasterBundleHash has a name, a
 * version-and-preinstall config, a list of BundleHash entries and named collections of bundle
 * names. BundleServerSettings builds its merged master list from these. Both MasterBundleHash and
 * BundleHash override equality by name, so Equals-based collection operations treat same-named
 * entries as one. Master names compare case-sensitively, while bundle names compare ignoring case.
 */
using TaldaRio.Extensions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TaldaRio.Settings {
    public class MasterBundleHash : Hashable {
        [HashableField("name", "", "Name")]
        private string bundleName;

        [HashableField("config", null, "Config")]
        private MasterBundleConfigHash config;

        [HashableField("bundles", null, "Bundles")]
        private BundleHash[] bundles;

        [HashableField("collection", null, "Collection")]
        private BundleCollectionHash[] collection;

        public MasterBundleHash() {}

        public string BundleName { get { return bundleName; } }
        public MasterBundleConfigHash Config { get { return config; } }
        public BundleHash[] Bundles { get { return bundles; } }
        public BundleCollectionHash[] Collection { get { return collection; } }

        /// <summary>
        /// Null and objects of any other type give false; otherwise the private overload compares
        /// names.
        /// </summary>
        public override bool Equals(object obj) {
            return obj != null && obj is MasterBundleHash && Equals(obj as MasterBundleHash);
        }

        /// <summary>
        /// Uses the static object.Equals, so two null names are equal and a null against a non-null
        /// name is not; strings compare ordinally and case-sensitively, so "Lobby" and "lobby"
        /// differ.
        /// </summary>
        bool Equals(MasterBundleHash other) {
            return Equals(BundleName, other.BundleName);
        }

        /// <summary>
        /// Hashes the name alone, in line with the name-only equality; bundleName must be non-null
        /// when this is called.
        /// </summary>
        public override int GetHashCode() {
            return bundleName.GetHashCode();
        }
    }

    /// <summary>
    /// Version and the preinstalled flag are 0 and false on a fresh object.
    /// </summary>
    public class MasterBundleConfigHash : Hashable {
        [HashableField("version", 0, "Version")]
        private int version;

        [HashableField("is_preinstalled", false, "IsPreinstalled")]
        private bool isPreinstalled;

        public MasterBundleConfigHash() { }

        public int Version { get { return version; } }
        public bool IsPreinstalled { get { return isPreinstalled; } }
    }

    /// <summary>
    /// A per-bundle record of name, type, version, GUID, required flag and preinstalled flag. None
    /// of these fields has an initializer, so a fresh object holds C# defaults.
    /// </summary>
    public class BundleHash : Hashable {
        [HashableField("name", "", "Name")]
        private string bundleName;

        [HashableField("type", AssetBundleManager.BundleType.Normal, "Type")]
        private AssetBundleManager.BundleType type;

        [HashableField("version", -1, "Version")]
        private int version;

        [HashableField("guid", "", "GUID")]
        private string guid;

        [HashableField("is_required", true, "IsRequired")]
        private bool isRequired;

        [HashableField("is_preinstalled", false, "IsPreinstalled")]
        private bool isPreinstalled;


        public BundleHash() { }

        public string BundleName { get { return bundleName; } }
        public AssetBundleManager.BundleType Type { get { return type; } }
        public int Version { get { return version; } }
        public string GUID { get { return guid; } }
        public bool IsRequired { get { return isRequired; } }
        public bool IsPreinstalled { get { return isPreinstalled; } }


        public override bool Equals(object other)
        {
            // The as-cast yields null for null or any other type, and the typed overload then
            // returns false.
            return Equals(other as BundleHash);
        }

        /// <summary>
        /// Compares names with EqualsIgnoreCase, so "Lobby" and "LOBBY" are equal; other's name is
        /// passed as the argument and this object's name is the receiver.
        /// </summary>
        public bool Equals(BundleHash other)
        {
            return other != null &&
                   other.bundleName.EqualsIgnoreCase(bundleName);
        }

        public override int GetHashCode()
        {
            return bundleName.GetHashCode();
        }
    }


    /// <summary>
    /// A named group that lists its bundles as name strings, not as BundleHash references.
    /// </summary>
    public class BundleCollectionHash : Hashable {
        [HashableField("name", "", "Name")]
        private string collectionName;

        [HashableField("bundles", null, "Bundles")]
        private string[] bundles;

        public BundleCollectionHash() { }

        public string CollectionName { get { return collectionName; } }
        public string[] Bundles { get { return bundles; } }
    }
}
