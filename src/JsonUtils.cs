using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using TaldaRio.Extensions;	// Importante
using UnityEngine;

/// <summary>
/// Helpers over Hashtable-based JSON trees.
/// </summary>
public static class JsonUtils {

	/// <summary>
	/// Walks nested tables by key, e.g. Get&lt;string&gt;(json, "a", "b") reads json["a"]["b"];
	/// returns null if a key is missing, an intermediate is not a Hashtable, or the leaf is not a
	/// T.
	/// </summary>
	public static T Get<T>(Hashtable json, params string[] path) where T : class
	{
		return Get<T>(json, 0, path);
	}

	static T Get<T>(Hashtable json, int i, string[] path) where T : class
	{
		if (json.ContainsKey(path[i]))
		{
			object value = json[path[i]];

			// ultimo punto debe dar un objeto T
			if (i == path.Length - 1)
			{
				return value as T;
			}
			// si tiene mas elementos y es un Hashtable seguimos mirando
			if (value is Hashtable)
			{
				return Get<T>((Hashtable)value, i + 1, path);
			}
		}

		return null;
	}

	/// <summary>
	/// Merges patch into json in place: keys only in json are kept, and both-table values merge
	/// recursively; any other clash takes the patch value.
	/// </summary>
	public static void Patch(Hashtable json, Hashtable patch)
	{
		foreach (DictionaryEntry item in patch)
		{
			object key = item.Key;
			object newValue = item.Value;

			if (json.ContainsKey(key))
			{
				// los elementos del json AND del patch son hastables: los MERGEA recursivamente
				// a no ser que IMPIDAN el merge poniendo "patch_nomerge"
				Hashtable currentItem = json[key] as Hashtable;
				Hashtable patchItem = newValue as Hashtable;
				if (currentItem != null && patchItem != null)
				{
					if (patchItem.ContainsKey("patch_nomerge"))
					{
						// Removing the tag mutates the caller's patch table, so the same patch
						// applied again will merge instead of replacing.
						patchItem.Remove("patch_nomerge");		// This is no merge which means we ignore patching sub items, so remove tag
						json[key] = patchItem;
					}
					else
					{
						Patch(currentItem, patchItem);
					}
				}
				// incoming item != currentItem: sobreescribimos con item
				else
				{
					json[key] = newValue;
				}
			}
			else
			{
				// json sin el elemento? añadimos item
				json[key] = newValue;
			}
		}
	}

	/**
	 * Para formatear el String JSON que estaba todo en una unica linia, para que sea mas humano.
	 * Fuente: http://stackoverflow.com/questions/4580397/json-formatter-in-c
	 */
	public static string FormatJson(string str)
	{
		// Indent grows by four spaces per open bracket; quoted tracks whether we are inside a
		// string so brackets, commas and colons there are copied verbatim.
		int indentation = 0;
		bool quoted = false;
		StringBuilder sb = new StringBuilder();

		for (int i = 0; i < str.Length; i++)
		{
			char ch = str[i];
			switch (ch)
			{
				case '{':
				case '[':
					sb.Append(ch);

					if (!quoted)
					{
						sb.AppendLine();
						Enumerable.Range(0, ++indentation).ForEach(item => sb.Append("    "));
					}

					break;

				case '}':
				case ']':

					if (!quoted)
					{
						sb.AppendLine();
						Enumerable.Range(0, --indentation).ForEach(item => sb.Append("    "));
					}

					sb.Append(ch);
					break;

				case '"':
					sb.Append(ch);

					// Counts backslashes before the quote: an odd run means the quote is escaped,
					// so "\\\"" keeps the string open while "\\\\" closes it.
					bool escaped = false;
					int index = i;
					while (index > 0 && str[--index] == '\\')
					{
						escaped = !escaped;
					}

					if (!escaped)
					{
						quoted = !quoted;
					}

					break;

				case ',':
					sb.Append(ch);

					if (!quoted)
					{
						sb.AppendLine();
						Enumerable.Range(0, indentation).ForEach(item => sb.Append("    "));
					}

					break;

				case ':':
					sb.Append(ch);

					if (!quoted)
					{
						sb.Append(" ");
					}

					break;

				default:
					sb.Append(ch);
					break;
			}
		}

		return sb.ToString();
	}
}
