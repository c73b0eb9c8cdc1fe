/*
 * Wraps single values and arrays in serializable objects that carry an Override flag. Hashable
 * writes the wrapped Value and uses ForceSerialize to decide whether to include the member. Each
 * concrete class only fixes the two type arguments. It also supplies the public parameterless
 * constructor that Activator needs.
 */
using UnityEngine;
using System;

namespace TaldaRio
{
	#region REFERENCES
	/// <summary>
	/// TField is the concrete subclass itself, which lets CreateNew return the exact derived type.
	/// </summary>
	[Serializable]
	public abstract class HashableField<TField, TFieldType> : IHashableField where TField : HashableField<TField, TFieldType>
	{
		/// <summary>
		/// Exposed as ForceSerialize. When true, Hashable.ToHash writes the member even at its
		/// default value. When false, ToHash skips it outside play mode but still writes it during
		/// play.
		/// </summary>
		[SerializeField]
		public bool Override;

		[SerializeField]
		public TFieldType Field;

		protected HashableField() {}

		public bool ForceSerialize { get { return Override; } }

		/// <summary>
		/// The setter casts without conversion, so a value of another type, or null for a
		/// value-type Field, throws.
		/// </summary>
		public object Value { get { return Field; } set { Field = (TFieldType)value; } }

		public IHashableField Create(object value)
		{
			return CreateNew((TFieldType)value);
		}

		/// <summary>
		/// Relies on TField having a public parameterless constructor.
		/// </summary>
		protected TField CreateNew(TFieldType Value)
		{
			TField field = Activator.CreateInstance<TField>();
			field.Field = Value;
			return field;
		}
	}
	#endregion

	#region DATATYPES
	[Serializable]
	public class HashableFieldBool : HashableField<HashableFieldBool, bool>
	{
		public HashableFieldBool() : base()
		{}
	}

	[Serializable]
	public class HashableFieldBoolArray : HashableField<HashableFieldBoolArray, bool[]>
	{
		public HashableFieldBoolArray() : base()
		{}
	}

	[Serializable]
	public class HashableFieldInt : HashableField<HashableFieldInt, int>
	{
		public HashableFieldInt() : base()
		{}
	}

	[Serializable]
	public class HashableFieldIntArray : HashableField<HashableFieldIntArray, int[]>
	{
		public HashableFieldIntArray() : base()
		{}
	}

	[Serializable]
	public class HashableFieldFloat : HashableField<HashableFieldFloat, float>
	{
		public HashableFieldFloat() : base()
		{}
	}

	[Serializable]
	public class HashableFieldFloatArray : HashableField<HashableFieldFloatArray, float[]>
	{
		public HashableFieldFloatArray() : base()
		{}
	}

	[Serializable]
	public class HashableFieldLong : HashableField<HashableFieldLong, long>
	{
		public HashableFieldLong() : base()
		{}
	}

	[Serializable]
	public class HashableFieldLongArray : HashableField<HashableFieldLongArray, long[]>
	{
		public HashableFieldLongArray() : base()
		{}
	}

	[Serializable]
	public class HashableFieldString : HashableField<HashableFieldString, string>
	{
		public HashableFieldString() : base()
		{}
	}

	[Serializable]
	public class HashableFieldStringArray : HashableField<HashableFieldStringArray, string[]>
	{
		public HashableFieldStringArray() : base()
		{}
	}

	[Serializable]
	public class HashableFieldHashable : HashableField<HashableFieldHashable, Hashable>
	{
		public HashableFieldHashable() : base()
		{}
	}
	
	[Serializable]
	public class HashableFieldHashableArray : HashableField<HashableFieldHashableArray, Hashable[]>
	{
		public HashableFieldHashableArray() : base()
		{}
	}
	#endregion
}
