// Stand-in for Sfs2X.Entities.Data.SFSArray and SFSArrayLite (SmartFoxServer 2X client): a typed list holding real data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
	public class SFSArray : ISFSArray
	{
		readonly List<SFSDataWrapper> data = new List<SFSDataWrapper>();

		public static SFSArray NewInstance() => new SFSArray();

		public int Size() => data.Count;
		public int Count => data.Count;
		public bool IsSynchronized => false;
		public object SyncRoot => data;
		public void CopyTo(Array array, int index) { foreach (var o in this) array.SetValue(o, index++); }
		public IEnumerator GetEnumerator() => data.Select(w => w.Data).GetEnumerator();
		public bool IsNull(int index) => index >= data.Count || data[index].Data == null;
		public void Add(SFSDataWrapper val) => data.Add(val);
		public SFSDataWrapper GetWrappedElementAt(int index) => data[index];
		public object GetElementAt(int index) => data[index].Data;
		public string GetDump(bool format = true)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < data.Count; i++) SFSValue.Dump(sb, i.ToString(), data[i], 0);
			return format ? sb.ToString() : sb.ToString().Replace("\n", " ").Replace("\t", "");
		}
		public string ToJson() => SFSValue.ToJson(this).ToString(Formatting.None);
		public override string ToString() => "[SFSArray, size: " + Size() + "]";

		/// <summary>
		/// Typed reads go through SFSValue.As, so an INT read with GetLong or GetDouble is
		/// converted in this stub, where the real SFSArray throws an InvalidCastException.
		/// </summary>
		T Get<T>(int index) => SFSValue.As<T>(data[index]);
		public bool GetBool(int index) => Get<bool>(index);
		public byte GetByte(int index) => Get<byte>(index);
		public short GetShort(int index) => Get<short>(index);
		public int GetInt(int index) => Get<int>(index);
		public long GetLong(int index) => Get<long>(index);
		public float GetFloat(int index) => Get<float>(index);
		public double GetDouble(int index) => Get<double>(index);
		public string GetUtfString(int index) => Get<string>(index);
		public ByteArray GetByteArray(int index) => Get<ByteArray>(index);
		public int[] GetIntArray(int index) => Get<int[]>(index);
		public long[] GetLongArray(int index) => Get<long[]>(index);
		public float[] GetFloatArray(int index) => Get<float[]>(index);
		public double[] GetDoubleArray(int index) => Get<double[]>(index);
		public string[] GetUtfStringArray(int index) => Get<string[]>(index);
		public ISFSArray GetSFSArray(int index) => Get<ISFSArray>(index);
		public ISFSObject GetSFSObject(int index) => Get<ISFSObject>(index);
	}

	public class SFSArrayLite : SFSArray
	{
		public static new SFSArrayLite NewInstance() => new SFSArrayLite();
	}
}
