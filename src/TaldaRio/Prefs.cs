using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Typed preferences over PlayerPrefs. Values are kept as text (a Hashtable as JSON); a persistent
	/// value is also kept in a file of its own under the persistent data path, which only
	/// ClearPersistentStorage wipes.
	/// </summary>
	public static class Prefs
	{
		private const string PERSISTENT_FILE = "prefs.persistent.json";

		private static Hashtable persistentStorage;
		private static readonly object fileLock = new object();

		private static string PersistentPath
		{
			get { return Path.Combine(Application.persistentDataPath, PERSISTENT_FILE); }
		}

		private static Hashtable Persistent
		{
			get
			{
				if (persistentStorage == null)
				{
					Init();
				}
				return persistentStorage;
			}
		}

		public static void Init()
		{
			var path = PersistentPath;
			persistentStorage = (File.Exists(path) ? File.ReadAllText(path).FromJSONString() : null) ?? new Hashtable();
		}

		public static T Get<T>(string key, T defaultValue = default(T), bool secure = false, bool persistent = false)
		{
			var text = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : (persistent ? Persistent[key] as string : null);
			if (text == null)
			{
				return defaultValue;
			}
			if (typeof(T) == typeof(Hashtable))
			{
				return (T)(object)(text.FromJSONString() ?? (object)defaultValue);
			}
			return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
		}

		public static void Set<T>(string key, T value, bool secure = false, bool save = false, bool persistent = false)
		{
			var hash = value as Hashtable;
			var text = hash != null ? hash.ToJSONString() : Convert.ToString(value, CultureInfo.InvariantCulture);
			PlayerPrefs.SetString(key, text);
			if (persistent)
			{
				Persistent[key] = text;
			}
			if (save)
			{
				Save();
			}
		}

		public static void DeleteKey(string key, bool secure = false, bool save = false, bool persistent = false)
		{
			PlayerPrefs.DeleteKey(key);
			if (persistent)
			{
				Persistent.Remove(key);
			}
			if (save)
			{
				Save();
			}
		}

		/// <summary>
		/// Writes PlayerPrefs and the persistent file; without blocking the file is written in the
		/// background.
		/// </summary>
		public static void Save(bool blocking = false)
		{
			PlayerPrefs.Save();
			var text = Persistent.ToJSONString();
			var path = PersistentPath;
			Action write = () => { lock (fileLock) { File.WriteAllText(path, text); } };
			if (blocking)
			{
				write();
			}
			else
			{
				Task.Run(write);
			}
		}

		public static void ClearPersistentStorage()
		{
			lock (fileLock)
			{
				persistentStorage = new Hashtable();
				File.Delete(PersistentPath);
			}
		}
	}
}
