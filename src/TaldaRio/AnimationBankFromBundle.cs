using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// This class defines the majority of the functions required to create a AnimationBank that loades animations from AssetBundles.
	/// 
	/// In short its job is to analyze an bundle and fetch the types it holds.
	/// </summary>
	public abstract class AnimationBankFromBundle<T> : AnimationBankBundle<T>, IAnimationBankFromBundle where T : AnimationBankBundle<T>
	{
		public AnimationBankFromBundle(AnimBundle bundle) : base(bundle)
		{
		}

		/// <summary>
		/// The bundle points back to this bank so that OnBundleDestroyed can be called when it goes
		/// away.
		/// </summary>
		protected override void SetBundle(AnimBundle bundle)
		{
			base.SetBundle(bundle);

			// set bank owner
			Bundle.Owner = this;
		}

		protected override void CleanupBank()
		{
			base.CleanupBank();

			// unload bundle if it exists
			if (Bundle != null)
			{
				// The bundle is unloaded with false, so assets already loaded from it stay alive.
				AssetBundleManager.UnLoadAssetBundleStatic(Bundle.Bundle, false);
			}
		}

		/// <summary>
		/// Removes this bank from its manager; with no owner nothing happens.
		/// </summary>
		public virtual void OnBundleDestroyed()
		{
			if (Owner != null)
			{
				Owner.UnregisterBank(this);
			}
		}

		/// <summary>
		/// Create a bank from a bundle id, this function is to restore assetbundle function after migration to new bundle-system
		/// </summary>
		/// <param name="BankName"></param>
		/// <returns></returns>
		public static T CreateOrNullFromBundle(string BankName)
		{
			var bundle = PersistentSingleton<AssetBundleManager, ReuseGameObject>.Instance.LoadAssetBundle<AnimBundle>(BankName);

			if (bundle != null)
			{
				return CreateOrNull(bundle);
			}

			return null;
		}

		public static T CreateOrNullFromBundle(AssetBundleManager.BundleConfig bundle)
		{
			return CreateOrNullFromBundle(bundle.Name);
		}

		/// <summary>
		/// creates a batch of banks that fit the given type
		/// </summary>
		/// <param name="masterBundle"></param>
		/// <param name="collectionId"></param>
		/// <returns></returns>
		public static List<T> CreateBanksFromMasterBundle(AssetBundleManager.MasterBundleConfig masterBundle, string collectionId)
		{
			List<T> givenList = new List<T>();

			// return all banks in this bundle
			var assetBundles = masterBundle.GetBundlesFromCollection(collectionId);
			if (assetBundles != null)
			{
				for (int i = 0; i < assetBundles.Count; i++)
				{
					// Bundles that fail to load are skipped, so the list can be shorter than the
					// collection, or empty.
					var bank = CreateOrNullFromBundle(assetBundles[i]);

					if (bank != null)
					{
						givenList.Add(bank);
					}
				}
			}

			return givenList;
		}
	}

	public class BundleAnimationBank : AnimationBankFromBundle<BundleAnimationBank>
	{
		public BundleAnimationBank(AnimBundle bundle) : base(bundle) { }
	}
}
