/*
 * Base class for sound banks that map string keys to audio clips and play them through
 * AudioManager. Each public method lowercases the key with ToLowerInvariant and passes it to an
 * abstract Bank* method that a subclass supplies. Shout also passes the returned source through
 * WrapWithOnFinished. Init stores the owner and runs InitBank, and clears the key cache only when
 * that succeeds. Cleanup releases the bank, clears the cache and drops the owner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public abstract class ShouterBank
	{
		public int LastIndex{ get; private set; }
		public IShouter Owner{ get; private set; }

		public bool Init(IShouter owner)
		{
			Owner = owner;
			// The cache is emptied after InitBank, so any keys read during initialisation are
			// fetched again on the next GetKeys call.
			if (InitBank())
			{
				CleanKeyCache();
				return true;
			}
			return false;
		}
		public void Cleanup()
		{
			CleanupBank();
			CleanKeyCache();
			Owner = null;
		}

		#region Abstract Methods
		protected abstract bool InitBank();
		protected abstract void CleanupBank();
		protected abstract void CleanupShout(string shout);
		protected abstract string[] GetBankKeys();
		protected abstract bool HasBankShout(string shout);
		protected abstract AudioSource BankLoadShout(string shout, bool loop);
		protected abstract AudioSource BankShout(string shout, bool fadeInOut = false);
		protected abstract AudioSource BankShout(string shout, int index, bool fadeInOut = false);
		protected abstract AudioSource BankShoutLoop(string shout);
		protected abstract List<AudioClip> BankGetClips();
		public abstract int GetNumClipsForShout(string shout);
		#endregion

		#region Key Management
		private string[] keyCache = new string[0];

		/// <summary>
		/// Return the sound banks keys, ensuring they are lower case
		/// </summary>
		public string[] GetKeys()
		{
			// An empty array counts as not cached, so a bank with no keys calls GetBankKeys again
			// on every call.
			if (keyCache == null || keyCache.Length == 0)
			{
				keyCache = GetBankKeys ().ToLower ();
			}
			return keyCache;
		}

		/// <summary>
		/// Clean the cache
		/// </summary>
		public void CleanKeyCache()
		{
			// Resizing to zero, rather than setting null, keeps keyCache non-null while marking it
			// stale for GetKeys.
			Array.Resize (ref keyCache, 0);
		}

		/// <summary>
		/// A less verbose way to create lists
		/// </summary>
		public List<string> Ls(params string[] elements)
		{
			var ret = new List<string> ();
			ret.AddRange (elements);
			return ret;
		}

		/// <summary>
		/// Returns the source unchanged; only the timing of the callback varies. With a source and
		/// clip, onFinished runs after timeout seconds, or after the clip length when timeout is
		/// negative. For example, timeout -1 with a 2.5 s clip waits 2.5 s, and timeout 0 waits
		/// zero seconds. With no source, no clip or no AudioManager, onFinished runs at once.
		/// </summary>
		AudioSource WrapWithOnFinished( AudioSource s, Action onFinished = null, float timeout = -1)
		{
			try
			{
				if (onFinished != null
				    && AudioManager.Instance != null
					&& s != null
					&& s.clip != null)
				{
					AudioManager.Instance.StartCoroutine(AudioManager.Instance.Chain(
						CoroutineExt.WaitForSeconds(timeout >= 0f ? timeout : s.clip.length),
						onFinished.Do()));
				}
				else if (onFinished != null)
				{
					onFinished();
				}
			}
			catch(Exception e)
			{
				// Any exception is logged, and onFinished is still invoked.
				PSLog.F(CommonLogCategories.Shouter, true, e)(PSLog.Format("Failed to call WrapWithOnFinished on audio source with error: {0}", e));
				if (onFinished != null)
				{
					onFinished();
				}
			}
			return s;
		}

		#endregion

		#region Static Interface
		public bool HasShout(string shout)
		{
			return HasBankShout (shout.ToLowerInvariant ());
		}
		public AudioSource LoadShout(string shout, bool loop)
		{
			return BankLoadShout(shout.ToLowerInvariant(), loop);
		}
		public AudioSource Shout(string shout, Action onFinished = null, float timeout = -1, bool fadeInOut = false)
		{
			return WrapWithOnFinished( BankShout(shout.ToLowerInvariant(), fadeInOut), onFinished, timeout);
		}
		public AudioSource Shout(string shout, int index, Action onFinished = null, float timeout = -1, bool fadeInOut = false)
		{
			return WrapWithOnFinished( BankShout(shout.ToLowerInvariant(), index, fadeInOut), onFinished, timeout);
		}
		public AudioSource ShoutLoop(string shout)
		{
			return BankShoutLoop(shout.ToLowerInvariant());
		}
		public List<AudioClip> GetClips()
		{
			return BankGetClips ();
		}

		protected void CleanupShout(Enum shout)
		{
			// Enum keys use the name from Name(), lowercased to match the string keys.
			CleanupShout (shout.Name ().ToLowerInvariant ());
		}
		#endregion
	}
}
