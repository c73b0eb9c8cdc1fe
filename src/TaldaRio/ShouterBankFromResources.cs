using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	/// <summary>
	/// A sound bank loads and organises sound clips from the Resources directory
	/// </summary>
	public abstract class ShouterBankFromResources : ShouterBank
	{
		#region Class Members
		/// <summary>
		/// Sound bank in which the keys are lower case and represents each category of sound
		/// </summary>
		private Dictionary<string, List<string>> soundBank = new Dictionary<string, List<string>>();
		#endregion

		/// <summary>
		/// Returns true if the sound is loaded from the Game Resources Folder and not 
		/// the Master Resources Folder 
		/// </summary>
		protected abstract bool IsGameBank ();

		#region Methods

		/// <summary>
		/// Always succeeds because entries come from AddToBank, which can be called before or after
		/// Init.
		/// </summary>
		protected override bool InitBank()
		{
			return true;
		}
		protected override List<AudioClip> BankGetClips()
		{
			// Clips are loaded from resource paths only when played, so there are none to list.
			return new List<AudioClip>();
		}

		protected override void CleanupBank()
		{
			soundBank.Clear ();
		}
		protected override void CleanupShout(string shout)
		{
			soundBank.Remove (shout);
		}

		/// <summary>
		/// Add a list of resources to a shout key. 
		/// This function should be called to setup the intial bank
		/// </summary>
		public void AddToBank(Enum shout, List<string> resources, string prefix = null)
		{
			AddToBank (shout.Name (), resources, prefix);
		}
		public void AddToBank(string shout, List<string> resources, string prefix = null)
		{
			// Lower-cased to match the keys the base class passes in.
			shout = shout.ToLowerInvariant ();
			if (!soundBank.ContainsKey (shout))
			{
				// Repeated calls for a key append to its list and keep duplicates. A duplicated
				// path is more likely to be picked at random.
				soundBank [shout] = new List<string> ();
			}
			// A null or empty prefix leaves the resource names as given.
			if (!String.IsNullOrEmpty (prefix))
			{
				resources.AppendPrefix (prefix);
			}
			soundBank [shout].AddRange (resources);
		}

		protected override string[] GetBankKeys()
		{
			return new List<string> (soundBank.Keys).ToArray ();
		}			
		protected override bool HasBankShout(string shout)
		{
			// A key whose list is empty counts as missing.
			return soundBank.ContainsKey (shout) && soundBank [shout].Count > 0;
		}
		public override int GetNumClipsForShout(string shout)
		{
			if (!soundBank.ContainsKey (shout))
			{
				return 0;
			}
			return soundBank [shout].Count;
		}

		/// <summary>
		/// Shout at random an audio clip associated with the shout
		/// </summary>
		protected override AudioSource BankShout(string shout, bool fadeInOut = false)
		{
			string res = GetSoundResourcePathRandom (shout);
			Pair<string, bool> p = AudioManager.ParseSoundKey (res);
			return fadeInOut ? AudioManager.Instance.PlaySoundFadeIn (p.First, p.Second) : AudioManager.Instance.PlaySound (p.First, p.Second);

		}
		/// <summary>
		/// Shout at the specified index audio clip from the list associated with the shout
		/// </summary>
		protected override AudioSource BankShout(string shout, int index, bool fadeInOut = false)
		{
			string res = GetSoundResourcePath (shout, index);
			Pair<string, bool> p = AudioManager.ParseSoundKey (res);
			return fadeInOut ? AudioManager.Instance.PlaySoundFadeIn (p.First, p.Second) : AudioManager.Instance.PlaySound (p.First, p.Second);
		}

		/// <summary>
		/// Loop the shout at random
		/// </summary>
		protected override AudioSource BankShoutLoop(string shout)
		{
			string res = GetSoundResourcePathRandom (shout);
			// Nothing is played and null is returned when the key is missing or has no paths.
			if (string.IsNullOrEmpty (res))
			{
				return null;
			}
			var source = AudioManager.Instance.LoadSoundAbs (res, true);
			AudioManager.Instance.PlaySound (source);
			return source;
		}

		/// <summary>
		/// Just load the shout into an AudioSource but do not play it
		/// </summary>
		protected override AudioSource BankLoadShout(string shout, bool loop)
		{
			string res = GetSoundResourcePathRandom (shout);
			if (string.IsNullOrEmpty (res))
			{
				return null;
			}
			return AudioManager.Instance.LoadSoundAbs (res, loop);
		}


		protected virtual string GetSoundResourcePathRandom(string shout)
		{
			if (!soundBank.ContainsKey (shout) ||
				soundBank [shout] == null)
			{
				return string.Empty;
			}
			var resources = soundBank [shout];
			if (resources.Count <= 0)
			{
				return string.Empty;
			}
			// The integer Random.Range excludes its upper bound, so 3 paths give an index of 0, 1
			// or 2.
			return GetSoundResourcePath (shout, UnityEngine.Random.Range (0, resources.Count));
		}
		protected virtual string GetSoundResourcePath(string shout, int index)
		{
			if (!soundBank.ContainsKey(shout) ||
				soundBank[shout] == null ||
				soundBank[shout].Count <= 0 ||
				!soundBank[shout].InRange(index))
			{
				return string.Empty;
			}
			// For example, entry "hit" gives "<folder>/Audio/hit". The folder argument is
			// !IsGameBank(), so false picks the game folder.
			return string.Format ("{0}/Audio/{1}", ProjectSettings.GetResourceFolder (!IsGameBank ()), soundBank [shout] [index]);
		}
		#endregion
	}
}
