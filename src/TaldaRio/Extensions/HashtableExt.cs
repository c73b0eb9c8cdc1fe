/*
 * Reads typed values from a Hashtable: TryGet reports success and leaves res untouched on failure,
 * and GetOrDefault returns def in that case.
 */
using System.Collections;
using TaldaRio.Helpers.CrossPlatform;

namespace TaldaRio.Extensions
{
	public static class HashtableExt
	{
		public static V GetOrDefault<V>(this Hashtable ht, object key, V def = default(V))
		{
			var result = def;
			ht.TryGet<V>(key, ref result);
			return result;
		}

		public static bool TryGet<V>(this Hashtable dict, object key, ref V res)
		{
			try
			{
				if (!dict.ContainsKey(key))
				{
					return false;
				}
				res = (V)dict[key];
				return true;
			}
			catch
			{
				// A null table, a null key or a failed cast to V all end here.
				return false;
			}
		}
	}
}
