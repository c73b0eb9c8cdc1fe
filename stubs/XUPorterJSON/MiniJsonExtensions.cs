// Stands in for XUPorter's MiniJSON extensions (namespace XUPorterJSON): JSON text to and from Hashtable/ArrayList, through Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace XUPorterJSON
{
	public static class MiniJsonExtensions
	{
		public static string toJson(this Hashtable obj) { return JsonConvert.SerializeObject(obj); }

		public static string toJson(this Dictionary<string, string> obj) { return JsonConvert.SerializeObject(obj); }

		public static Hashtable hashtableFromJson(this string json) { return Decode(json) as Hashtable; }

		public static ArrayList arrayListFromJson(this string json) { return Decode(json) as ArrayList; }

		// As MiniJSON: objects become Hashtables, arrays ArrayLists, numbers doubles; text that does not parse gives null.
		static object Decode(string json)
		{
			if (json == null) return null;
			try
			{
				var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
				return FromToken(JToken.ReadFrom(reader));
			}
			catch (JsonException) { return null; }
		}

		static object FromToken(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var table = new Hashtable();
					foreach (var p in (JObject)token) table[p.Key] = FromToken(p.Value);
					return table;
				case JTokenType.Array:
					var list = new ArrayList();
					foreach (var item in (JArray)token) list.Add(FromToken(item));
					return list;
				case JTokenType.Integer:
				case JTokenType.Float: return token.Value<double>();
				case JTokenType.Boolean: return token.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined: return null;
				default: return token.ToString();
			}
		}
	}
}
