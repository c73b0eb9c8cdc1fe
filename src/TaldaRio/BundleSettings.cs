/*
 * Settings holding the list of collection ids and per-bundle metadata. It offers a static accessor
 * for the normalized id list and a lookup from bundle GUID to metadata index.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using UnityEngine;

namespace TaldaRio
{   
    public class BundleSettings : BaseSettings<BundleSettings>
    {
        // Collections
        public CollectionSettingsEntry CollectionSettings;
        public List<BundleMeta> BundleMetaData;

        [System.Serializable]
        public class CollectionSettingsEntry : ICopyable<CollectionSettingsEntry> 
        {
            public List<string> CollectionIdList;

			/// <summary>
			/// The copy gets its own list object built by CopyableExt, so the copy does not share
			/// the list reference with the source.
			/// </summary>
			public CollectionSettingsEntry GenerateCopy()
			{
				CollectionSettingsEntry copy = new CollectionSettingsEntry();
				copy.CollectionIdList = CopyableExt.GenerateListCopy(this.CollectionIdList);
				return copy;
			}
        }

		public static List<string> GetCollectionIds()
		{
			var settings = GetInstance();

			if (settings != null)
			{
				// The raw ids pass through the RemoveDuplicates and ToLower extensions. The result
				// is null when no settings instance exists.
				return settings.CollectionSettings.CollectionIdList.RemoveDuplicates(true).ToLower();
			}

			return null;
		}

        /// <summary>
        /// Returns the index of the first entry whose GUID is non-empty and equals bundleGUID
        /// ignoring case, otherwise -1. An entry with an empty GUID never matches, even for an
        /// empty argument.
        /// </summary>
        public int FindBundleMeta(string bundleGUID)
        {
			for (int i = 0; i < BundleMetaData.Count; i++)
			{
				if (!string.IsNullOrEmpty(BundleMetaData[i].GUID) && BundleMetaData[i].GUID.EqualsIgnoreCase(bundleGUID))
				{
					return i;
				}
			}
			
			return -1;
        }
    }
}
