// Stand-in for the value handling inside Sfs2X (SmartFoxServer 2X client): typed reads, JSON in and out, dumps.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
	internal static class SFSValue
	{
		static bool IsNum(Type t) => t == typeof(byte) || t == typeof(short) || t == typeof(int) || t == typeof(long) || t == typeof(float) || t == typeof(double);

		// A typed read: the stored value as T. Numbers convert between number types (data files carry plain JSON numbers) and
		// an SFSArray reads as a typed array; any other mismatch throws InvalidCastException as the real client does.
		public static T As<T>(SFSDataWrapper w)
		{
			object v = w?.Data;
			if (v == null) return default;
			if (v is T t) return t;
			Type tt = typeof(T);
			if (IsNum(v.GetType()) && IsNum(tt)) return (T)Convert.ChangeType(v, tt, CultureInfo.InvariantCulture);
			if (tt.IsArray && v is ISFSArray a)
			{
				Type et = tt.GetElementType();
				Array r = Array.CreateInstance(et, a.Size());
				for (int i = 0; i < r.Length; i++) r.SetValue(Convert.ChangeType(a.GetWrappedElementAt(i).Data, et, CultureInfo.InvariantCulture), i);
				return (T)(object)r;
			}
			if (tt == typeof(ByteArray) && v is ISFSArray) return (T)(object)new ByteArray(As<byte[]>(w));
			return (T)v;
		}

		public static SFSDataWrapper FromJson(JToken j)
		{
			switch (j.Type)
			{
				case JTokenType.Object:
					var o = new SFSObject();
					foreach (var p in (JObject)j) o.Put(p.Key, FromJson(p.Value));
					return new SFSDataWrapper(SFSDataType.SFS_OBJECT, o);
				case JTokenType.Array:
					var a = new SFSArray();
					foreach (var e in (JArray)j) a.Add(FromJson(e));
					return new SFSDataWrapper(SFSDataType.SFS_ARRAY, a);
				case JTokenType.Integer:
					long l = (long)j;
					return l >= int.MinValue && l <= int.MaxValue ? new SFSDataWrapper(SFSDataType.INT, (int)l) : new SFSDataWrapper(SFSDataType.LONG, l);
				case JTokenType.Float: return new SFSDataWrapper(SFSDataType.DOUBLE, (double)j);
				case JTokenType.Boolean: return new SFSDataWrapper(SFSDataType.BOOL, (bool)j);
				case JTokenType.Null: case JTokenType.Undefined: return new SFSDataWrapper(SFSDataType.NULL, null);
				default: return new SFSDataWrapper(SFSDataType.UTF_STRING, (string)j);
			}
		}

		public static JToken ToJson(object v)
		{
			switch (v)
			{
				case ISFSObject o: var jo = new JObject(); foreach (var k in o.GetKeys()) jo[k] = ToJson(o.GetData(k).Data); return jo;
				case ISFSArray a: var ja = new JArray(); for (int i = 0; i < a.Size(); i++) ja.Add(ToJson(a.GetWrappedElementAt(i).Data)); return ja;
				case ByteArray b: return new JArray((b.Bytes ?? new byte[0]).Select(x => (int)x));
				case Array arr: return new JArray(arr.Cast<object>().Select(ToJson));
				case null: return JValue.CreateNull();
				default: return new JValue(v);
			}
		}

		public static void Dump(StringBuilder sb, string key, SFSDataWrapper w, int depth)
		{
			sb.Append('\t', depth).Append('(').Append(((SFSDataType)w.Type).ToString().ToLowerInvariant()).Append(") ").Append(key).Append(':');
			if (w.Data is ISFSObject o) { sb.Append('\n'); foreach (var k in o.GetKeys()) Dump(sb, k, o.GetData(k), depth + 1); }
			else if (w.Data is ISFSArray a) { sb.Append('\n'); for (int i = 0; i < a.Size(); i++) Dump(sb, i.ToString(), a.GetWrappedElementAt(i), depth + 1); }
			else sb.Append(' ').Append(w.Data is IEnumerable e && !(w.Data is string) ? "[" + string.Join(", ", e.Cast<object>()) + "]" : w.Data is ByteArray b ? "[" + b.Length + " bytes]" : Convert.ToString(w.Data, CultureInfo.InvariantCulture)).Append('\n');
		}
	}
}
