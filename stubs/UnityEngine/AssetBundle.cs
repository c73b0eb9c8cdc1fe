// Stands in for Unity's AssetBundle family (AssetBundle, its requests, Caching, CachedAssetBundle, Hash128).
// A bundle here is a zip archive of files in the resources format (see Resources.cs); an asset is named by its file's base name
// (or any path ending in it, as "assets/ui/x.prefab"), case-insensitive.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, KeyValuePair<string, byte[]>> m_Files = new Dictionary<string, KeyValuePair<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

		public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromMemory(binary, 0);
		/// <summary>
		/// The crc argument is ignored here; Unity rejects the data when a nonzero crc does not
		/// match its content.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
		{
			if (binary == null) return null;
			try
			{
				AssetBundle b = new AssetBundle();
				using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.Length > 0 || e.Name.Length > 0))
					{
						MemoryStream ms = new MemoryStream();
						using (Stream s = e.Open()) s.CopyTo(ms);
						b.m_Files[Key(e.FullName)] = new KeyValuePair<string, byte[]>(e.FullName, ms.ToArray());
					}
				Engine.s_Assets.Add(b);
				return b;
			}
			catch (InvalidDataException) { Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'."); return null; }
		}
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => LoadFromMemoryAsync(binary, 0);
		/// <summary>
		/// Loads synchronously, so the request is already done when returned; in Unity the request
		/// finishes in a later frame.
		/// </summary>
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) { AssetBundleCreateRequest r = new AssetBundleCreateRequest { assetBundle = LoadFromMemory(binary, crc) }; r.Finish(); return r; }
		static AssetBundle WithName(AssetBundle b, string n) { if (b != null) b.m_Name = n; return b; }
		static string Key(string path) { string f = path.Replace('\\', '/').Split('/').Last(); int dot = f.IndexOf('.'); return dot > 0 ? f.Substring(0, dot) : f; }

		public bool Contains(string name) => m_Files.ContainsKey(Key(name));
		public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
		public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
		public Object LoadAsset(string name, Type type)
		{
			string key = Key(name);
			if (!m_Files.TryGetValue(key, out KeyValuePair<string, byte[]> f)) return null;
			if (!m_Loaded.TryGetValue(key + "|" + type.FullName, out Object o) || !o)
				m_Loaded[key + "|" + type.FullName] = o = Resources.FromBytes(f.Key, f.Value, type);
			return o;
		}
		public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
		public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();
		public Object[] LoadAllAssets(Type type) => m_Files.Keys.Select(k => LoadAsset(k, type)).Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object o in m_Loaded.Values) if (o) Engine.DestroyNow(o);
			m_Loaded.Clear(); m_Files.Clear();
			Engine.DestroyNow(this);
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}
	public class AssetBundleRequest : ResourceRequest
	{
		internal Object[] m_All;
	}

	public struct CachedAssetBundle
	{
		public string name { get; set; }
		public Hash128 hash { get; set; }
		public CachedAssetBundle(string name, Hash128 hash) { this.name = name; this.hash = hash; }
	}

	// the bundle cache: which bundle versions were downloaded in this run (bundles themselves stay in memory)
	public static class Caching
	{
		static readonly HashSet<string> s_Cached = new HashSet<string>();
		internal static void MarkCached(CachedAssetBundle b) { lock (s_Cached) s_Cached.Add(b.name + "|" + b.hash); }
		public static bool IsVersionCached(string url, Hash128 hash) { lock (s_Cached) return s_Cached.Contains(url + "|" + hash); }
		public static bool IsVersionCached(CachedAssetBundle b) => IsVersionCached(b.name, b.hash);
		/// <summary>
		/// Only forgets the recorded versions and always returns true; Unity's ClearCache deletes
		/// cached bundle files and returns false when the cache is in use.
		/// </summary>
		public static bool ClearCache() { lock (s_Cached) s_Cached.Clear(); return true; }
	}

	[Serializable]
	public struct Hash128 : IEquatable<Hash128>, IComparable<Hash128>
	{
		[SerializeField] uint u32_0, u32_1, u32_2, u32_3;
		public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { this.u32_0 = u32_0; this.u32_1 = u32_1; this.u32_2 = u32_2; this.u32_3 = u32_3; }
		public static Hash128 Parse(string hashString)
		{
			string h = (hashString ?? "").PadRight(32, '0').Substring(0, 32);
			uint P(int i) { uint v = 0; for (int k = 7; k >= 0; k--) { int c = Convert.ToInt32(h.Substring(i * 8 + k, 1), 16); v = (v << 4) | (uint)c; } return v; }
			try { return new Hash128(P(0), P(1), P(2), P(3)); } catch (FormatException) { return new Hash128(); }
		}
		public override string ToString()
		{
			string S(uint v) { string s = ""; for (int k = 0; k < 8; k++) { s += "0123456789abcdef"[(int)(v & 0xF)]; v >>= 4; } return s; }
			return S(u32_0) + S(u32_1) + S(u32_2) + S(u32_3);
		}
		public bool Equals(Hash128 o) => u32_0 == o.u32_0 && u32_1 == o.u32_1 && u32_2 == o.u32_2 && u32_3 == o.u32_3;
		public override bool Equals(object o) => o is Hash128 h && Equals(h);
		public override int GetHashCode() => HashCode.Combine(u32_0, u32_1, u32_2, u32_3);
		public int CompareTo(Hash128 o) => string.CompareOrdinal(ToString(), o.ToString());
		public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
		public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
	}
}
