/*
 * Holds two serialized configuration types. LoadingStyleConfig maps loading-screen style fields to
 * hashable keys, with defaults for the colors, cache type and scale. ParticlesSettingsAsset stores
 * a list of particle prefab entries along with pooling settings, and its lookups return null
 * rather than an empty result when there are no entries.
 */
using System;
using System.Linq;
using UnityEngine;
using TaldaRio.Settings;

namespace TaldaRio
{
    /// <summary>
    /// The loading style configuration.
    /// </summary>
    [Serializable]
    [Name("loading")]
    public class LoadingStyleConfig : Hashable
    {
        [HashableField("font_style"), Tooltip("Font style")]
        public FontStyleConfig FontStyle;
        [HashableField("primary_color"), Tooltip("Primary color for the loading screen")]
        public Color PrimaryColor    = Color.white;
        [HashableField("secondary_color"), Tooltip("Secondary color for the loading screen")]
        public Color SecondaryColor = Color.gray;
        [HashableField("remote_sprite_resource"), Tooltip("RemoteSprite Resource")]
        public string RemoteSpriteResource;        
        [HashableField("collection_name"), Tooltip("Collection Name")]
        public string CollectionName;        
        /// <summary>
        /// The default given in the attribute repeats the field initializer, here
        /// CacheType.Version; the same holds for scale at 2f.
        /// </summary>
        [HashableField("remote_sprite_cache_type", DownloadController.CacheType.Version), Tooltip("RemoteSprite CacheType")]
        public DownloadController.CacheType RemoteSpriteCacheType = DownloadController.CacheType.Version;
        [HashableField("scale", 2f), Tooltip("Scale")]
        public float Scale = 2f;
    }

    /// <summary>
    /// Each entry pairs a prefab reference with its particle parameters, and the pool sizes below
    /// apply to every entry alike.
    /// </summary>
    public class ParticlesSettingsAsset : ScrtiptableAsset<ParticlesSettingsAsset>
    {
        [Serializable]
        public class ParticlesSettingsEntry
        {
            [SerializeField]
            private EditableStringAssetRef prefab;
            [SerializeField]
            private ParticlesParams particlesParams;

            public EditableStringAssetRef Prefab
            {
                get { return this.prefab; }
            }

            public ParticlesParams ParticlesParams
            {
                get { return this.particlesParams; }
            }
        }

        [SerializeField]
        private System.Collections.Generic.List<ParticlesSettingsEntry> entries;

        /// <summary>
        /// Controls whether or not particle pooling will be enabled.
        /// </summary>
        [SerializeField]
        private bool enablePooling = true;

        /// <summary>
        /// the initial size of the pool for each entry
        /// </summary>
        [SerializeField]
        private int poolInitialSize = 2;

        /// <summary>
        /// the max size of the pool for each entry
        /// </summary>
        [SerializeField]
        private int poolMaxSize = 10;

        public System.Collections.Generic.List<ParticlesSettingsEntry> Entries { get { return this.entries; } }
        public bool EnablePooling { get { return this.enablePooling; } }
        public int PoolInitialSize { get { return this.poolInitialSize; } }
        public int PoolMaxSize { get { return this.poolMaxSize; } }

        /// <summary>
        /// Returns each entry's prefab path in list order, or null when the list is missing or
        /// empty, so callers must handle null rather than an empty list.
        /// </summary>
        public System.Collections.Generic.List<string> GetPrefabNames()
        {
            return this.entries != null && this.entries.Count > 0
                ? this.entries.Select(e => e.Prefab.Path).ToList()
                : null;
        }

        /// <summary>
        /// Returns null for a missing or empty list or for an index at or past the end. For
        /// example, with three entries GetEntry(2) returns the last one and GetEntry(3) returns
        /// null.
        /// </summary>
        public ParticlesSettingsEntry GetEntry(int idx)
        {
            return this.entries != null && this.entries.Count > 0 && idx < this.entries.Count
                ? this.entries[idx]
                : null;
        }
    }
}
