using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;

namespace TaldaRio.Settings
{
	/// <summary>
	/// Generic portability and abstractness for hashables which use dictionaries with Hashtable values structed as ``<string, Hashtable>``. This contariner Hashable class
	/// serves as a direct Hashable type that can serve as a ``HashableField`` member of a ``HashableObject``.
	/// </summary>
	public class StringKeyHashable<T> : Hashable where T : Hashable
	{
		/// <summary>
		/// The internal hash which stores the dictionary. This need not be accessed from outside in most cases because of the span
		/// of methods which retrieve the dictionary and pass its to various serializers and deserializer and are defined in ``Hashable``, such
		/// as ``HashableField`` and ``FromHash``.
		/// </summary>
		Dictionary<string, T> internalHash = new Dictionary<string, T>();
		
		/// <summary>
		/// Gets the hash count. Shortcut for ``GetHash().Count``.
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get { return internalHash.Count; }
		}

		/// <summary>
		/// Determines whether this instance contains the key in the underlying dictionary.
		/// </summary>
		/// <returns><c>true</c> if this instance contains the key the specified key; otherwise, <c>false</c>.</returns>
		/// <param name="key">Key.</param>
		public bool ContainsKey(string key)
		{
			return internalHash.ContainsKey(key);
		}
		/// <summary>
		/// A shorthard for accessing a child Hashable of the hash. If the hash does not contain ``key``, ``defaultValue``
		/// is returned.
		/// </summary>
		/// <returns>The hash.</returns>
		/// <param name="key">Key.</param>
		/// <param name="defaultValue">Default value.</param>
		public T Get(string key, T defaultValue = null)
		{
			return ContainsKey(key) ? internalHash[key] : defaultValue;
		}

		/// <summary>
		/// Initializes this instance with data from the hashtable. All children will be constructed based on
		/// the ``ValueType`` target type. If not the hash will silently fail to initialize that child's value.
		/// </summary>
		/// <param name="hash">Hash.</param>
		/// <param name="dataOnly">If set to ``true`` data only.</param>
		public override void FromHash(Hashtable hash, bool dataOnly = false)
		{
			// The hash is unwrapped by Name only when dataOnly is false and a name is set;
			// otherwise it is used as it stands.
			var target = hash != null && !dataOnly && !string.IsNullOrEmpty(Name) ? hash.GetHash(Name) : hash;
			// Existing entries are always dropped, even when the input hash is null.
			internalHash.Clear();
			if(target == null)
			{
				return;
			}
			
			// A non-string key throws an InvalidCastException here.
			foreach(string key in target.Keys.Cast<string>())
			{
				var item = Activator.CreateInstance<T>();
				item.FromHash(target[key] as Hashtable);//Will just use defaults if we pass null value
				// The name is set after FromHash, so the child reads its data as data only and is
				// not unwrapped by this key.
				item.Name = key;
				internalHash.Add(key, item);
			}
		}

		/// <summary>
		/// Serializes this instance to the <see cref="System.Collections.Hashtable"/> by serializing all child ``Hashable``'s into it
		/// and wrapping it for ``Name`` unless ``dataOnly`` is ``true``
		/// </summary>
		/// <returns><c>true</c>, if to hash was ased, <c>false</c> otherwise.</returns>
		/// <param name="dataOnly">If set to ``true`` serialize the hash without wrapping it in a key name.</param>
		/// <param name="withDefaults">If set to ``true`` serialize default values.</param>
		public override Hashtable ToHash(bool dataOnly = false, bool withDefaults = false)
		{
			var dataHash = new Hashtable();
			foreach(var kvp in internalHash)
			{
				// Children are always serialized data only; the wrapping key here is the
				// dictionary key.
				dataHash.Add(kvp.Key, kvp.Value.ToHash(true, withDefaults));
			}

			if (dataOnly || string.IsNullOrEmpty(Name))
			{
				return dataHash;
			}
			else
			{
				var hash = new Hashtable();
				hash.Add(Name, dataHash);
				return hash;
			}
		}
	}
}
