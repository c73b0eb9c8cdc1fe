/*
 * Sound bank backed by an asset bundle. During InitBank, the clip names for each key are resolved
 * into AudioClips once and cached per key, then played through AudioManager, picked at random or
 * by index. The constructor links the ShouterBankBundle back to this bank and deserializes it
 * before Init runs. The static factories load bundles by name and build banks of type T by
 * reflection. They return null, or skip the entry, when loading or construction fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class ShouterBankFromBundle<T> : ShouterBank, IShouterBankFromBundle where T : class
	{
		public ShouterBankFromBundle (ShouterBankBundle bundle)
		{
			Bundle = bundle;
			Bundle.Owner = this;
			Bundle.DeserializeBank ();
		}

		/// <summary>
		/// Sound bank in which the keys are lower case and represents each category of sound
		/// </summary>
		// For faster access, we organise the resources such that only the ones associated with each category is exposed off this property
		Dictionary<string, List<AudioClip>> audioCache = new Dictionary<string, List<AudioClip>>();
		/// <summary>
		/// Holds the resolved clips of all keys, with each clip added once through AddUnique;
		/// GetClips returns this list itself.
		/// </summary>
		public List<AudioClip> ClipList = new List<AudioClip> ();
		public ShouterBankBundle Bundle{ get; private set; }

		public override string ToString ()
		{
			return "<{0}:{1}>".Fmt (Bundle.name, typeof(T).FullName);
		}

		protected override bool InitBank ()
		{
			if (Bundle == null)
			{
				PSLog.E(CommonLogCategories.Shouter, true)(PSLog.Format(
					"Can not init bank from bundle if no bundle has been provided!"));
				return false;
			}
			if (Bundle.Bundle == null || 
				Bundle.Bundle.Audios == null ||
				Bundle.Bundle.Audios.Count == 0)
			{
				PSLog.W(CommonLogCategories.Shouter, true)(PSLog.Format(
					"Can not init bank from bundle that has no audios!"));
				return false;
			}
			// initialize bank
			var keys = GetKeys ();
			// The keys come from GetKeys, so they are the lowercased bundle keys and match the
			// lowercased shout names that the public methods pass in.
			for (int i = 0; i < keys.Length; ++i)
			{
				var names = Bundle.GetBank (keys [i]);
				if (names != null && names.Length > 0)
				{
					// An existing list for a key is kept and appended to, so a repeated key adds
					// its clips to one list.
					if (!audioCache.ContainsKey(keys[i]))
					{
						audioCache [keys [i]] = new List<AudioClip> ();
					}
					for (int j = 0; j < names.Length; ++j)
					{
						var clip = Bundle.Bundle.FindAudio (names [j]);
						// Names the bundle cannot resolve are skipped, so a key's clip list can be
						// shorter than its name list, or empty.
						if (clip != null)
						{
							audioCache [keys [i]].Add (clip);
							ClipList.AddUnique (clip);
						}
					}
				}
			}
			return true;
		}
		protected override List<AudioClip> BankGetClips ()
		{
			return ClipList;
		}
		protected override void CleanupBank ()
		{
			if (Bundle != null)
			{
				audioCache.Clear ();
				if (Bundle.Bundle != null)
				{
					AssetBundleManager.UnLoadAssetBundleStatic (Bundle.Bundle, true);
				}
			}
		}
		protected override void CleanupShout (string shout)
		{
			audioCache.Remove (shout);
		}

		/// <summary>
		/// Delegate called when the bundle is destroyed so we can perform some cleanup for the bank.
		/// </summary>
		public virtual void OnBundleDestroyed ()
		{
			// Detaches this bank from its owner; it does nothing once Cleanup has set Owner to
			// null.
			if(Owner != null)
				Owner.UnregisterBank (this);
		}
		protected override string[] GetBankKeys ()
		{
			return Bundle == null ? new string[]{ } : Bundle.GetKeys ();
		}
		protected override bool HasBankShout (string key)
		{
			// A key whose list is empty counts as absent.
			return audioCache.ContainsKey (key) && audioCache [key].Count > 0;
		}
		public override int GetNumClipsForShout (string key)
		{
			return !audioCache.ContainsKey (key) ? 0 : audioCache [key].Count;
		}
		protected override AudioSource BankShout (string shout, bool fadeInOut = false)
		{
			var source = GetSoundRandom (shout);
			// For an unknown or empty key, GetSoundRandom returns null, and that null is passed on
			// to AudioManager.
			return fadeInOut ? AudioManager.Instance.PlaySoundFadeIn (source) : AudioManager.Instance.PlaySound (source);
		}
		protected override AudioSource BankShout (string shout, int index, bool fadeInOut = false)
		{
			var source = GetSound (shout, index);
			return fadeInOut ? AudioManager.Instance.PlaySoundFadeIn (source) : AudioManager.Instance.PlaySound (source);
		}
		protected override AudioSource BankShoutLoop (string shout)
		{
			var source = GetSoundRandom (shout);
			if (source != null)
			{
				// Looping is set before PlaySound starts the source.
				source.loop = true;
			}
			return AudioManager.Instance.PlaySound (source);
		}
		protected virtual AudioSource GetSoundRandom(string shout)
		{
			var list = !audioCache.ContainsKey (shout) ? null : audioCache [shout];
			if (list == null || list.Count == 0)
			{
				return null;
			}
			// The integer overload of Random.Range excludes its upper bound, so with 3 clips the
			// index is 0, 1 or 2.
			return AudioManager.Instance.LoadSound (list[UnityEngine.Random.Range(0, list.Count)]);
		}
		protected virtual AudioSource GetSound(string shout, int index)
		{
			var list = !audioCache.ContainsKey (shout) ? null : audioCache [shout];
			// An index outside the list gives null instead of throwing.
			if (list == null || list.Count == 0 || !list.InRange(index))
			{
				return null;
			}
			return AudioManager.Instance.LoadSound (list [index]);
		}

		protected override AudioSource BankLoadShout (string shout, bool loop)
		{
			var source = GetSoundRandom (shout);
			if (source == null)
			{
				return null;
			}
			// The source is loaded but not played; the caller decides when to start it.
			source.loop = loop;
			return source;
		}


		#region Static Interface
		public static T CreateOrNull(string BankName)
		{
			ShouterBankBundle bundle = AssetBundleManager.Instance.LoadAssetBundle<ShouterBankBundle> (BankName);
			if(bundle != null)
			{
				try
				{
					// T must have a constructor that takes a ShouterBankBundle; any exception from
					// finding or running it is logged, and null is returned.
					return (T)System.Activator.CreateInstance (typeof(T), new object[] { bundle });
				}
				catch(Exception e)
				{
					PSLog.F(CommonLogCategories.Shouter, true, e)(PSLog.Format(
						"Failed to create ShouterBankBundle {0} with error: {1}", 
						BankName, e));
				}
			}
			return null;
		}
		public static T CreateOrNull(AssetBundleManager.BundleConfig bundle)
		{
			return CreateOrNull (bundle.Name);
		}
		public static List<T> CreateBanksFromMasterBundle(AssetBundleManager.MasterBundleConfig masterBundle, string collectionId)
		{
			var list = masterBundle.GetBundlesFromCollection (collectionId);
			// If GetBundlesFromCollection returns null, the result is an empty list.
			return list != null ? CreateBanksFromBundleList (list) : new List<T> ();
		}
		public static List<T> CreateBanksFromBundleList(List<AssetBundleManager.BundleConfig> bundleList)
		{
			var ret = new List<T> ();
			if (bundleList != null)
			{
				for (int i = 0; i < bundleList.Count; ++i)
				{
					// Bundles that fail to load or construct are left out, so the result can be
					// shorter than bundleList.
					var bank = ShouterBankFromBundle<T>.CreateOrNull (bundleList [i]);
					if (bank != null)
					{
						ret.Add (bank);
					}
				}
			}
			return ret;
		}
		#endregion
	}
}
