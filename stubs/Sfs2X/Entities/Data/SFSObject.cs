// Stand-in for Sfs2X.Entities.Data.SFSObject and SFSObjectLite (SmartFoxServer 2X client): a typed key/value map holding real data.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
	public class SFSObject : ISFSObject
	{
		readonly Dictionary<string, SFSDataWrapper> data = new Dictionary<string, SFSDataWrapper>();

		public static SFSObject NewInstance() => new SFSObject();
		public static SFSObject NewFromJsonData(string json) => (SFSObject)SFSValue.FromJson(JToken.Parse(json)).Data;

		public bool ContainsKey(string key) => key != null && data.ContainsKey(key);
		public bool IsNull(string key) => !ContainsKey(key) || data[key].Data == null;
		public string[] GetKeys() => data.Keys.ToArray();
		public int Size() => data.Count;
		public SFSDataWrapper GetData(string key) => key != null && data.TryGetValue(key, out var w) ? w : null;
		public string GetDump(bool format = true)
		{
			var sb = new StringBuilder();
			foreach (var k in data.Keys) SFSValue.Dump(sb, k, data[k], 0);
			return format ? sb.ToString() : sb.ToString().Replace("\n", " ").Replace("\t", "");
		}
		public string ToJson() => SFSValue.ToJson(this).ToString(Formatting.None);
		public override string ToString() => "[SFSObject, size: " + Size() + "]";

		/// <summary>
		/// Typed reads go through SFSValue.As, so a stored INT read with GetLong or GetDouble is
		/// converted in this stub, where the real SFSObject throws an InvalidCastException.
		/// </summary>
		T Get<T>(string key) => SFSValue.As<T>(GetData(key));
		public bool GetBool(string key) => Get<bool>(key);
		public byte GetByte(string key) => Get<byte>(key);
		public short GetShort(string key) => Get<short>(key);
		public int GetInt(string key) => Get<int>(key);
		public long GetLong(string key) => Get<long>(key);
		public float GetFloat(string key) => Get<float>(key);
		public double GetDouble(string key) => Get<double>(key);
		public string GetUtfString(string key) => Get<string>(key);
		public string GetText(string key) => Get<string>(key);
		public bool[] GetBoolArray(string key) => Get<bool[]>(key);
		public ByteArray GetByteArray(string key) => Get<ByteArray>(key);
		public short[] GetShortArray(string key) => Get<short[]>(key);
		public int[] GetIntArray(string key) => Get<int[]>(key);
		public long[] GetLongArray(string key) => Get<long[]>(key);
		public float[] GetFloatArray(string key) => Get<float[]>(key);
		public double[] GetDoubleArray(string key) => Get<double[]>(key);
		public string[] GetUtfStringArray(string key) => Get<string[]>(key);
		public ISFSArray GetSFSArray(string key) => Get<ISFSArray>(key);
		public ISFSArray GetSfsArray(string key) => Get<ISFSArray>(key);
		public ISFSObject GetSFSObject(string key) => Get<ISFSObject>(key);

		public void Put(string key, SFSDataWrapper val) => data[key] = val;
		void Put(string key, SFSDataType t, object v) => data[key] = new SFSDataWrapper(v == null ? SFSDataType.NULL : t, v);
		public void PutBool(string key, bool val) => Put(key, SFSDataType.BOOL, val);
		public void PutByte(string key, byte val) => Put(key, SFSDataType.BYTE, val);
		public void PutShort(string key, short val) => Put(key, SFSDataType.SHORT, val);
		public void PutInt(string key, int val) => Put(key, SFSDataType.INT, val);
		public void PutLong(string key, long val) => Put(key, SFSDataType.LONG, val);
		public void PutFloat(string key, float val) => Put(key, SFSDataType.FLOAT, val);
		public void PutDouble(string key, double val) => Put(key, SFSDataType.DOUBLE, val);
		public void PutUtfString(string key, string val) => Put(key, SFSDataType.UTF_STRING, val);
		public void PutIntArray(string key, int[] val) => Put(key, SFSDataType.INT_ARRAY, val);
		public void PutLongArray(string key, long[] val) => Put(key, SFSDataType.LONG_ARRAY, val);
		public void PutUtfStringArray(string key, string[] val) => Put(key, SFSDataType.UTF_STRING_ARRAY, val);
		public void PutSFSArray(string key, ISFSArray val) => Put(key, SFSDataType.SFS_ARRAY, val);
		public void PutSFSObject(string key, ISFSObject val) => Put(key, SFSDataType.SFS_OBJECT, val);
	}

	public class SFSObjectLite : SFSObject
	{
		public static new SFSObjectLite NewInstance() => new SFSObjectLite();
	}
}
