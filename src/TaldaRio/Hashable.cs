using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using System.Text;
using TaldaRio.Helpers.CrossPlatform;
using TaldaRio.Extensions;

namespace TaldaRio
{
	[Serializable]
	public class Hashable
	{
		#region Static
		/// <summary>
		/// Reflection results are cached per concrete type for the whole process, so attributes are
		/// read once per type no matter how many instances are built.
		/// </summary>
		[NonSerialized]
		static Dictionary<Type, Pair<Dictionary<string, Pair<HashableFieldAttribute, MemberInfo>>, Dictionary<string, Pair<HashableFieldCheckAttribute, MemberInfo>>>> reflectionData =
			new Dictionary<Type, Pair<Dictionary<string, Pair<HashableFieldAttribute, MemberInfo>>, Dictionary<string, Pair<HashableFieldCheckAttribute, MemberInfo>>>>();

		#endregion
		private string name;

		#region Constructors
		public Hashable()
		{
			this.GatherReflectionData(this.GetType());
		}

		public Hashable(Hashtable hash)
		{
			this.FromHash(hash);
		}

		void GatherReflectionData(Type type)
		{
			if (!reflectionData.ContainsKey(type))
			{
				// Caching the pair of field and check maps means later attribute changes on a type
				// are never seen until the process restarts.
				reflectionData[type] = Hashable.GatherHashableAttributes(type, this);
			}
		}

		Dictionary<string, Pair<HashableFieldAttribute, MemberInfo>> GetHashableFields(Type type)
		{
			GatherReflectionData(type);
			// First holds the serialized fields keyed by their attribute key; Second holds the
			// check members keyed the same way.
			return reflectionData[type].First;
		}

		Pair<HashableFieldCheckAttribute, MemberInfo> GetHashableCheck(Type type, HashableFieldAttribute field)
		{
			GatherReflectionData(type);
			// Returns null when no check member shares this field's key.
			return reflectionData[type].Second.ContainsKey(field.Key) ? reflectionData[type].Second[field.Key] : null;
		}
		#endregion

		#region Hash Processing
		public virtual Hashtable ToHash()
		{
			return ToHash(false, false);
		}

		/// <summary>
		/// Only members that are forced or differ from their default are written unless
		/// withDefaults is set, so an untouched object can produce an empty table.
		/// </summary>
		public virtual Hashtable ToHash(bool dataOnly = false, bool withDefaults = false)
		{
			Hashtable raw = new Hashtable();

			var fields = GetHashableFields(GetType());
			foreach (var fieldData in fields)
			{
				// this member needs to be included, even with default value
				var forceSerialize = IsForceSerialize(fieldData);
				// Outside play mode, an IHashableField whose Override flag is off is skipped
				// entirely, even when withDefaults is set.
				if (!Application.isPlaying && forceSerialize.HasValue && !forceSerialize.Value)
				{
					continue;
				}

				if (forceSerialize.HasValue || withDefaults || IsChanged(fieldData.Value.Second, fieldData.Value.First.DefaultValue))
				{
					// Once forceSerialize has a value the member is written regardless of whether
					// it differs from its default.
					var value = this.GetValue(fieldData.Value.Second, fieldData.Value.First.DefaultValue);
					if (IsValid(fieldData.Value.Second, this, value))
					{
						var current = raw;
						// A dotted key such as "stats.hp" becomes nested tables: { stats: { hp:
						// value } }.
						var keys = HashableCaseUtils.ApplyCase(CaseBehaviour, fieldData.Key).Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
						for (int idx = 0; idx < keys.Length; ++idx)
						{
							string k = keys[idx];
							if (idx == keys.Length - 1)
							{
								// Hashtable.Add throws on a duplicate key, so a plain key that
								// equals the prefix of a dotted key (for example "stats" alongside
								// "stats.hp") cannot both be written.
								current.Add(k, value);
							}
							else
							{
								// An intermediate table is created only when missing, so dotted
								// keys that share a prefix (for example "a.b" and "a.c") are
								// written into the same nested table.
								if (!current.ContainsKey(k))
								{
									current.Add(k, new Hashtable());
								}
								current = current[k] as Hashtable;
							}
						}
					}
				}
			}

			// With a name present, the data is wrapped one level deep under that name; FromHash
			// expects the same wrapping unless dataOnly is set.
			if (dataOnly || string.IsNullOrEmpty(this.Name))
			{
				return raw;
			}
			else
			{
				var result = new Hashtable();
				result.Add(this.Name, raw);
				return result;
			}
		}

		public virtual void FromHash(Hashtable hash, bool dataOnly = false)
		{
			// When a name is present and dataOnly is false, only the sub-table stored under that
			// name is read.
			var data = (hash != null && !dataOnly && !string.IsNullOrEmpty(this.Name)) ? hash.GetHash(this.Name) : hash;

			var fields = GetHashableFields(GetType());
			foreach (var fieldData in fields)
			{
				var assigned = false;
				if (data != null)
				{
					var current = data;
					var keys = HashableCaseUtils.ApplyCase(CaseBehaviour, fieldData.Key).Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
					for (int idx = 0; idx < keys.Length; ++idx)
					{
						string k = keys[idx];
						// When an intermediate key is missing, the remaining parts are still
						// tested against the same table, so "a.b" can match a top-level "b".
						if (current.ContainsKey(k))
						{
							if (idx == keys.Length - 1)
							{
								SetValue(fieldData.Value.Second, this, current[k]);
								assigned = true;
							}
							else
							{
								// If the nested entry is not a Hashtable, current becomes null and
								// the next ContainsKey call throws.
								current = current[k] as Hashtable;
							}
						}
					}
				}
				// missing key
				if (!assigned)
				{
					// Every member that is absent from the input is reset to its declared default,
					// so FromHash overwrites the whole state rather than merging into it.
					SetValue(fieldData.Value.Second, this, fieldData.Value.First.DefaultValue);
				}
			}
		}

		public static Hashable CreateOrNull(Type t, Hashtable hash, bool dataOnly = false)
		{
			// The cast yields null for a type that does not derive from Hashable, and the
			// following call then throws.
			var hashable = Activator.CreateInstance(t) as Hashable;
			hashable.FromHash(hash, dataOnly);
			return hashable;
		}

		public static T CreateOrNull<T>(Hashtable hash, bool dataOnly = false) where T : Hashable
		{
			return CreateOrNull(typeof(T), hash, dataOnly) as T;
		}
		#endregion

		#region Implementation references
		public virtual string Name
		{
			get
			{
				// An explicitly assigned name takes precedence over the NameAttribute on the type.
				if (StringUtils.IsValid(name))
				{
					return name;
				}

				var info = Utils.GetAttribute<NameAttribute>(GetType());
				return null == info ? string.Empty : info.Name;
			}
			set
			{
				name = value;
			}
		}

		public virtual CaseBehaviourType CaseBehaviour
		{
			get
			{
				var info = Utils.GetAttribute<CaseBehaviourAttribute>(GetType());
				// Keys and enum strings are lowercased unless the type carries a
				// CaseBehaviourAttribute.
				return null == info ? CaseBehaviourType.Lower : info.Behaviour;
			}
		}

		public void ResetDefaults()
		{
			var fields = GetHashableFields(GetType());
			foreach (var fieldData in fields)
			{
				SetValue(fieldData.Value.Second, this, fieldData.Value.First.DefaultValue);
			}
		}
		#endregion

		#region Attribute Helpers
		public static HashableFieldAttribute GetHashableField(MemberInfo member)
		{
			return Utils.GetAttribute<HashableFieldAttribute>(member);
		}

		public static HashableFieldCheckAttribute GetHashableFieldCheck(MemberInfo member)
		{
			return Utils.GetAttribute<HashableFieldCheckAttribute>(member);
		}

		private static Pair<Dictionary<string, Pair<HashableFieldAttribute, MemberInfo>>, Dictionary<string, Pair<HashableFieldCheckAttribute, MemberInfo>>> GatherHashableAttributes(Type type, object instance)
		{
			List<MemberInfo> members = new List<MemberInfo>();
			List<Type> typeHierarchy = new List<Type>();
			// Walks from the concrete type up through its bases for as long as they are still
			// Hashable, so the derived class is listed first.
			for (var t = type; ReflectionHelpers.IsAssignableFromX(typeof(Hashable), t); t = t.BaseType)
			{
				typeHierarchy.Add(t);
			}

			foreach (var t in typeHierarchy)
			{
				members.AddRange(t.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
				members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
			}

			var fields = new Dictionary<string, Pair<HashableFieldAttribute, MemberInfo>>();
			var fieldChecks = new Dictionary<string, Pair<HashableFieldCheckAttribute, MemberInfo>>();
			foreach (var m in members)
			{
				var field = GetHashableField(m);
				// The first member found for a key wins, so a derived class's member hides a base
				// member with the same key.
				if (null != field && !fields.ContainsKey(field.Key))
				{
					fields[field.Key] = new Pair<HashableFieldAttribute, MemberInfo>(field, m);
				}

				var fieldCheck = GetHashableFieldCheck(m);
				if (null != fieldCheck && !fieldChecks.ContainsKey(fieldCheck.Key))
				{
					fieldChecks[fieldCheck.Key] = new Pair<HashableFieldCheckAttribute, MemberInfo>(fieldCheck, m);
				}
			}

			return new Pair<Dictionary<string, Pair<HashableFieldAttribute, MemberInfo>>, Dictionary<string, Pair<HashableFieldCheckAttribute, MemberInfo>>>(fields, fieldChecks);
		}
		#endregion

		public void Dump()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Format("Hashable [{0}]:", Name));

			var fields = GetHashableFields(GetType());
			foreach (var fieldData in fields)
			{
				sb.AppendLine(string.Format(" - [{0}] key({1}) type({2}) value({3})",
					fieldData.Value.Second.Name, HashableCaseUtils.ApplyCase(CaseBehaviour, fieldData.Key), fieldData.Value.Second.GetUnderlyingType(), this.GetValue(fieldData.Value.Second, fieldData.Value.First.DefaultValue)));
			}

			PSLog.L(CommonLogCategories.Core, true)(PSLog.Format("{0}", new object[] { sb.ToString() }));
		}

		#region Member Hashing
		protected List<Pair<HashableFieldAttribute, MemberInfo>> GetFields()
		{
			List<Pair<HashableFieldAttribute, MemberInfo>> output = new List<Pair<HashableFieldAttribute, MemberInfo>>();

			var fields = GetHashableFields(GetType());
			foreach (var fieldData in fields)
			{
				output.Add(fieldData.Value);
			}

			return output;
		}

		/// <summary>
		/// Returns type without context, useful for non-reflective members
		/// </summary>
		/// <param name="m"></param>
		/// <returns></returns>
		protected virtual Type GetType(MemberInfo m)
		{
			if (m is FieldInfo)
			{
				return (m as FieldInfo).FieldType;
			}
			else if (m is PropertyInfo)
			{
				return (m as PropertyInfo).PropertyType;
			}
			return null;
		}

		/// <summary>
		/// Returns value either from object instance or provided/calculated default value.
		/// </summary>
		/// <param name="m">Field/Property from the given object instance.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Value type is what the usecase says</returns>
		protected virtual object GetRawValue(MemberInfo m, object defaultValue)
		{
			try
			{
				object value = null;
				if (m is FieldInfo)
				{
					value = (m as FieldInfo).GetValue(this);
				}
				else if (m is PropertyInfo)
				{
					value = (m as PropertyInfo).GetValue(this, null);
				}
				return value;

			}
			catch (Exception exc)
			{
				Debug.LogWarning(string.Format("Failed to get a value! {0}", exc));
			}
			return defaultValue;
		}

		protected T GetTypesRawValue<T>(MemberInfo m, T defaultValue)
		{
			try
			{
				return (T)this.GetRawValue(m, defaultValue);
			}
			catch (Exception exc)
			{
				Debug.LogWarning(string.Format("Failed to get a typed value! {0}", exc));
			}
			return defaultValue;
		}

		protected virtual object GetValue(MemberInfo m, object defaultValue)
		{
			try
			{
				object value = GetRawValue(m, defaultValue);

				// The value returned here is the wire form (enum string or int, colour hex,
				// nested table and so on), not the member's own type.
				return GetResolvedValue(value, null != Utils.GetAttribute<RejectNullorEmptyAttribute>(m));
			}
			catch (Exception exc)
			{
				Debug.LogWarning(string.Format("Failed to get a value! {0}", exc));
			}
			return defaultValue;
		}

		private object GetResolvedValue(object value, bool rejectNullOrEmpty)
		{
			if (null != value)
			{
				var type = value.GetType();
				if (value is Enum)
				{
					if (null != Utils.GetAttribute<FlagsAttribute>(type))
					{
						// Flags enums are written as their number (an int), so values above 255
						// are kept.
						return Convert.ToInt32(value);
					}
					else
					{
						return HashableCaseUtils.ApplyCase(CaseBehaviour, value.ToString());
					}
				}
				else if (rejectNullOrEmpty && value is string && string.IsNullOrEmpty(value as string))
				{
					return null;
				}
				else if (value is Color)
				{
					var c32 = (Color32)(Color)value;
					return c32.ColorToHex();
				}
				else if (value is long)
				{
					// A long is written as a string; ConvertValue parses it back with
					// long.TryParse.
					return Convert.ToString((long)value);
				}
				else if (value is Hashable)
				{
					// Nested objects are always written without their name wrapper, which matches
					// the dataOnly read in ConvertValue.
					return (value as Hashable).ToHash(dataOnly: true);
				}
				else if (type.IsArrayX() || typeof(IList).IsAssignableFromX(type))
				{
					var array = new ArrayList();
					var enumerable = value as IEnumerable;
					foreach (var e in enumerable)
					{
						var val = GetResolvedValue(e, rejectNullOrEmpty);
						// With rejectNullOrEmpty, null elements and empty-string elements are
						// dropped, so the list can come back shorter.
						if (null != val || !rejectNullOrEmpty)
						{
							array.Add(val);
						}
					}
					return array;
				}
				else if (typeof(IDictionary).IsAssignableFromX(type))
				{
					var hashtable = new Hashtable();
					var dict = value as IDictionary;
					foreach (DictionaryEntry entry in dict)
					{
						var val = GetResolvedValue(entry.Value, rejectNullOrEmpty);
						if (null != val || !rejectNullOrEmpty)
						{
							hashtable.Add(entry.Key, val);
						}
					}
					return hashtable;
				}
				else if (null != value && value is IHashableField)
				{
					return GetResolvedValue((value as IHashableField).Value, rejectNullOrEmpty);
				}
			}

			return value;
		}

		/// <summary>
		/// Determines whether the hashable value will be forced to serialize or it gets checked against
		/// being changed to serialize it only when its value is different from the designated default value.
		/// Default return null means it depends on whether its value has changed versus it's default value.
		/// </summary>
		/// <param name="field"></param>
		/// <returns>True if the member value should be included into hashable regardless of changes, false if the forced value shouldn't be serialized.</returns>
		protected virtual bool? IsForceSerialize(KeyValuePair<string, Pair<HashableFieldAttribute, MemberInfo>> field)
		{
			// check if hashable field's forced value
			var hashableField = this.GetRawValue(field.Value.Second, null) as IHashableField;
			// Null means the member is not an IHashableField, and the caller then falls back to
			// the change check.
			return (null == hashableField) ? (bool?)null : hashableField.ForceSerialize;
		}

		/// <summary>
		/// Introspects the given member into Type to see if it was changed from default value from any context.
		/// </summary>
		/// <param name="m">Reflection member field/property of the given instance.</param>
		/// <param name="defaultValue">The default value which was used on the member as initialization value.</param>
		/// <returns>True: member has been changed from the default value and not the default value from runtime; False: otherwise.</returns>
		protected virtual bool IsChanged(MemberInfo m, object defaultValue)
		{
			Type type = GetType(m);
			if (null == type)
			{
				return false;
			}

			var memberValue = GetRawValue(m, defaultValue);
			return CheckDefaultValue(type, memberValue, defaultValue);
		}

		private bool CheckDefaultValue(Type type, object value, object defaultValue)
		{
			if (null != value)
			{
				if (typeof(Color).IsAssignableFromX(type) && value is Color)
				{
					// A colour counts as changed only when its default is a non-empty hex string;
					// otherwise control falls through to Equals against that default.
					string defaultValueStr = (defaultValue as string);
					if (!string.IsNullOrEmpty(defaultValueStr))
					{
						var c32 = (Color32)(Color)value;
						return !c32.Equals(defaultValueStr.HexToColor(c32));
					}
				}
				else if (type.IsArray) // Array special case
				{
					// For any array, "changed" means non-empty, whatever the default is.
					return ((value as Array).Length > 0);
				}
				else if (value is string && defaultValue is string && string.IsNullOrEmpty(defaultValue as string))
				{
					return !string.IsNullOrEmpty(value as string);
				}
				else if (typeof(IHashableField).IsAssignableFromX(type) && value is IHashableField)
				{
					// The result is negated here, so a field wrapper is reported changed when its
					// inner value matches the default.
					return !CheckDefaultValue(value.GetType(), (value as IHashableField).Value, defaultValue);
				}

				return (false == value.Equals(defaultValue));
			}

			return false;
		}

		/// <summary>
		/// Validates the provided value taken from reflection as valid to be serialized.
		/// </summary>
		/// <param name="m">Member</param>
		/// <param name="instance">Instance of the reflected hashtable</param>
		/// <param name="value">Value taken via reflection</param>
		/// <returns>True for valid, otherwise false value</returns>
		protected virtual bool IsValid(MemberInfo m, object instance, object value)
		{
			if (null != value && value is Hashtable)
			{
				return (value as Hashtable).Count > 0;
			}
			// Null passes and is written as null; only an empty string or an empty table is
			// rejected.
			return null == value || !(value is string) ||!string.IsNullOrEmpty(value as string);
		}

		protected virtual bool SetValue(MemberInfo m, object instance, object value)
		{
			try
			{
				if (m is FieldInfo)
				{
					var f = m as FieldInfo;
					f.SetValue(instance, ConvertValue(f.FieldType, value));
					return true;
				}
				else if (m is PropertyInfo)
				{
					var p = m as PropertyInfo;
					p.SetValue(instance, ConvertValue(p.PropertyType, value), null);
					return true;
				}
			}
			catch (Exception exc)
			{
				// If value is null this line throws a NullReferenceException inside the catch
				// block.
				PSLog.E(CommonLogCategories.Core, true)(PSLog.Format("Failed to set value of type {0} into member {1} of {2}. Error: {3}. Value: <{4}>", new object[] { value.GetType().Name, m.Name, instance.GetType().Name, exc, value.ToString() }));
			}
			return false;
		}

		/// <summary>
		/// Provides a default value that matches the type provided.
		/// Ex: value type => 0, else => null.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		protected static object GetDefault(Type type)
		{
			if (ReflectionHelpers.IsValueTypeX(type))
			{
				return Activator.CreateInstance(type);
			}
			else if (ReflectionHelpers.IsArrayX(type))
			{
				// Arrays default to an empty array of the element type, so the member is never
				// null.
				return Array.CreateInstance(ReflectionHelpers.GetElementTypeX(type), 0);
			}
			else if(type == typeof(string))
			{
				return string.Empty;
			}
			return null;
		}

		protected static bool IsNumeric(object value)
		{
			return null != value && (value is int || value is float || value is double);
		}

		/// <summary>
		/// Given the data type and a potential value, this method will attempt to convert it to make it
		/// compatible for hashable serialization.
		/// </summary>
		/// <param name="type">destination type</param>
		/// <param name="value">value to convert</param>
		/// <returns>Converted value to the destination type and -OR- the given value, and -OR- default value of the destination type.</returns>
		public static object ConvertValue(Type type, object value)
		{
			// support for special data types on first, serializing into/from string and myriad of other tricks
			if (typeof(Color).IsAssignableFromX(type))
			{
				if (value is string)
				{
					var hex = value as string;
					// An unparsable hex string falls back to white.
					return (Color)hex.HexToColor((Color32)Color.white);
				}
				else if (value is ArrayList)
				{
					var bytes = (value as ArrayList).To<byte>();
					if (null != bytes)
					{
						if (bytes.Count == 3 || bytes.Count == 4)
						{
							// Three bytes are read as opaque RGB: [255,0,0] becomes red with alpha
							// 0xFF.
							var color32 = new Color32(bytes[0], bytes[1], bytes[2], (bytes.Count == 4) ? bytes[3] : (byte)0xFF);
							return (Color)color32;
						}
					}
				}
			}
			else if (typeof(Hashable).IsAssignableFromX(type))
			{
				if (null == value)
				{
					// A missing nested object is rebuilt from an empty table, so every member
					// takes its default rather than the nested object being null.
					return Hashable.CreateOrNull(type, new Hashtable(), dataOnly: true);
				}
				else if (value is string)
				{
					return Hashable.CreateOrNull(type, (value as string).FromJSONString(), dataOnly: true);
				}
				else 
				{
					return Hashable.CreateOrNull(type, value as Hashtable, dataOnly: true);
				}				
			}
			else if (typeof(int) == type && null != value)
			{
				return Convert.ToInt32(value);
			}
			else if (typeof(long) == type && null != value)
			{
				long result = 0;
				// Accepts the string form that GetResolvedValue produces for long values.
				if (value is string && long.TryParse(value as string, out result))
				{
					return result;
				}
				return Convert.ToInt64(value);
			}
			else if (typeof(float) == type && null != value)
			{
				return Convert.ToSingle(value);
			}
			else if (typeof(double) == type && null != value)
			{
				return Convert.ToDouble(value);
			}
			else if (type.IsEnumX() && IsNumeric(value))
			{
				return Enum.ToObject(type, Convert.ToInt32(value));
			}
			else if (type.IsEnumX() && (value is string))
			{
				return (value as string).ToEnum(type, true);
			}
			else if (type.IsArrayX() || typeof(IList).IsAssignableFromX(type))
			{
				var values = value as ArrayList;
				if (null != values)
				{
					if (type.IsArrayX())
					{
						Type arrayType = type.GetElementTypeX();
						var array = Array.CreateInstance(arrayType, values.Count);
						for (int i = 0; i < values.Count; ++i)
						{
							array.SetValue(ConvertValue(arrayType, values[i]), i);
						}
						return array;
					}
					else
					{
						// The element type is taken from the first generic argument, so a
						// non-generic IList throws here.
						var genericType = type.GetGenericArguments()[0];

						var list = Activator.CreateInstance(type) as IList;
						for (int i = 0; i < values.Count; ++i)
						{
							list.Add(ConvertValue(genericType, values[i]));
						}
						return list;
					}
				}
			}
			else if (typeof(Hashtable) != type && typeof(IDictionary).IsAssignableFromX(type))
			{
				var values = value as Hashtable;
				if (null != values)
				{
					var genericTypes = type.GetGenericArguments();

					var dict = Activator.CreateInstance(type) as IDictionary;
					foreach (DictionaryEntry entry in values)
					{
						// Keys are copied unconverted; only the values are converted to the second
						// generic argument.
						dict[entry.Key] = ConvertValue(genericTypes[1], entry.Value);
					}
					return dict;
				}
			}
			else if (typeof(IHashableField).IsAssignableFromX(type))
			{
				return HashableFieldFactory.Create(type, value);
			}
			// When nothing matched, a null input becomes the type's default, and any other value
			// is returned unchanged.
			return value != null ? value : GetDefault(type);
		}
		#endregion
	}
}
