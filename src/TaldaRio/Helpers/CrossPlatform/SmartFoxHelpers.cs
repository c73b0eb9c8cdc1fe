/*
 * Converts between SmartFox data containers and plain Hashtable/ArrayList trees so that payloads
 * can be moved to and from JSON text. ToHash and ToArrayList walk ISFSObject and ISFSArray values
 * recursively, unwrapping nested objects and arrays. ToSfsObject, ToSfsArray and ToSfsDataWrapper
 * call one another in the other direction, tagging each leaf with an SFSDataType. ToJsonX and the
 * string form of ToSfsObject add the JSON text step on each end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Protocol.Serialization;

namespace TaldaRio.Helpers.CrossPlatform
{
	/// <summary> Functions to bridge SmartFoxClientAPI types and related operations. </summary>
	public static class SmartFoxHelpers
	{
		#region General helpers

		/// <summary>
		/// Returns the same Hashtable instance unchanged; CreateBaseEvent routes event parameters
		/// through it.
		/// </summary>
		public static Hashtable SanitizeHashtableX(this Hashtable h)
		{
			return h;
		}

		/// <summary>
		/// Flattens to a Hashtable first so nested objects and arrays reach the serializer as
		/// Hashtables and ArrayLists.
		/// </summary>
		public static string ToJsonX(this ISFSObject sfsObj)
		{
			return ToHash(sfsObj).ToJSONString();
		}

		#endregion

		#region Wrappers

		public class SfsDictionary<TKey, TValue> 
			: Dictionary<TKey, TValue>, SerializableSFSType
		{
			public SfsDictionary()
			    : base()
			{ }
		}
		#endregion

		#region JSON <-> SFS Conversion
		/// <summary>
		/// Recurses on SFS_OBJECT and SFS_ARRAY entries; every other wrapped type is stored as its
		/// raw Data value.
		/// </summary>
		public static Hashtable ToHash(this ISFSObject sfsObj)
		{
			var h = new Hashtable();
			foreach(var key in sfsObj.GetKeys())
			{
				var wrapper = sfsObj.GetData(key);
				switch(wrapper.Type)
				{
					case (int) SFSDataType.SFS_OBJECT:
						h.Add(key, ((ISFSObject) wrapper.Data).ToHash());
						break;
					case (int) SFSDataType.SFS_ARRAY:
						h.Add(key, ((ISFSArray) wrapper.Data).ToArrayList());
						break;
					default:
						h.Add(key, wrapper.Data);
						break;
				}
			}
			return h;
		}
		
		/// <summary>
		/// Walks elements by index, so the resulting ArrayList keeps the SFS array's order.
		/// </summary>
		public static ArrayList ToArrayList(this ISFSArray sfsArray)
		{
			var arr = new ArrayList();
			for(var i = 0; i < sfsArray.Size(); i++)
			{
				var wrapper = sfsArray.GetWrappedElementAt(i);
				switch(wrapper.Type)
				{
					case (int) SFSDataType.SFS_OBJECT:
						arr.Add(((ISFSObject) wrapper.Data).ToHash());
						break;
					case (int) SFSDataType.SFS_ARRAY: 
						arr.Add(((ISFSArray) wrapper.Data).ToArrayList());
						break;
					default: 
						arr.Add(wrapper.Data);
						break;
				}
			}
			return arr;
		}

		public static ISFSObject ToSfsObject(this string json)
		{
			return json.FromJSONString().ToSfsObject();
		}
		
		public static ISFSObject ToSfsObject(this Hashtable h)
		{
			var returnObject = SFSObjectLite.NewInstance();

			// Keys are cast to string, so a non-string key throws InvalidCastException.
			foreach(DictionaryEntry branch in h)
				returnObject.Put((string) branch.Key, branch.Value.ToSfsDataWrapper());
			
			return returnObject;
		}

		public static ISFSArray ToSfsArray(this ArrayList array)
		{
			var returnArray = SFSArrayLite.NewInstance();

			for(var i = 0; i < array.Count; i++)
			{
				var wrapper = array[i].ToSfsDataWrapper();
				if(wrapper == null)
					throw new InvalidOperationException("JSON > ISFSArray error: could not decode value for object: "+array[i]);
				returnArray.Add(wrapper);
			}
			return returnArray;
		}
		
		/// <summary>
		/// Accepts only null, int, long, double, bool, string, Hashtable and ArrayList; any other
		/// type, such as float or short, reaches the ArgumentException below.
		/// </summary>
		public static SFSDataWrapper ToSfsDataWrapper(this object data)
		{
			if(data == null)
				return new SFSDataWrapper(SFSDataType.NULL, null);
			if(data is int)
				return new SFSDataWrapper(SFSDataType.INT, (int) data);
			else if(data is long)
				return new SFSDataWrapper(SFSDataType.LONG, (long) data);
			else if(data is double)
				return new SFSDataWrapper(SFSDataType.DOUBLE, (double) data);
			else if(data is bool)
				return new SFSDataWrapper(SFSDataType.BOOL, (bool) data);
			else if(data is string)
				return new SFSDataWrapper(SFSDataType.UTF_STRING, (string) data);
			else if(data is Hashtable)
			{
				var dataH = data as Hashtable;
				// An empty table becomes NULL rather than an empty object, so {"a":{}} converted
				// here and back through ToHash yields "a" mapped to null.
				return dataH.Count == 0 ? new SFSDataWrapper(SFSDataType.NULL, null) : new SFSDataWrapper(SFSDataType.SFS_OBJECT, dataH.ToSfsObject());
			}
			else if(data is ArrayList)
				return new SFSDataWrapper(SFSDataType.SFS_ARRAY, (data as ArrayList).ToSfsArray());
			throw new ArgumentException(
				String.Format("Unrecognized DataType while converting JsonData object to SFSObject. Object: {0}, Type: {1}", data,
					data.GetType().ToString()));
		}

		public static BaseEvent CreateBaseEvent(string type, Hashtable h)
		{
			return new BaseEvent(type, h.SanitizeHashtableX());
		}
		#endregion
	}
}
