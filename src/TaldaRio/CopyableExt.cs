/*
 * Builds new lists of copied elements, one per source element; a null source list gives an empty
 * list rather than null.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public static class CopyableExt
	{
		public static List<T> GenerateListCopy<T>(this List<T> l) where T : ICopyable<T>
		{
			List<T> output = new List<T>();
			if (l != null)
				foreach (var i in l)
				{
					// The cast calls GenerateCopy through the interface, so explicit interface
					// implementations are reached too.
					var ci = (ICopyable<T>)i;
					output.Add(ci.GenerateCopy());
				}
			return output;
		}

		public static List<string> GenerateListCopy(this List<string> l)
		{
			List<string> output = new List<string>();
			if (l != null)
				foreach (string s in l)
				{
					output.Add(s.Copy());
				}
			return output;
		}
	}
}
