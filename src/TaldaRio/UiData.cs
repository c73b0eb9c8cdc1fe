/*
 * Fills the public instance fields of a UiData subclass from a GameObject hierarchy using
 * reflection, matching each field name to a transform name under the root. GameObject fields
 * receive the object that was found, and Component-typed fields receive a component of the field's
 * type from that object. Any other field type throws SerializationException. A missing object or
 * component throws NullReferenceException, unless the field carries Optional, in which case the
 * field is set to null.
 */
using TaldaRio.Extensions;
using TaldaRio.Helpers.CrossPlatform;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine;

namespace TaldaRio {
	internal class UiData {
		[AttributeUsage(AttributeTargets.Field)]
		public class Optional : Attribute {
			public Optional()
				: base() {
			}
		}

		public void InitFrom(GameObject root) {
			var self = this;
			var fields = self.ThrowIfNull().GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
			foreach (var f in fields) {
				var type = f.FieldType;
				if ((type == typeof(GameObject))) {
					f.SetValue(self, FindGameObject(root, self, f));
				}
				else if ((type.IsSubclassOfX(typeof(Component)))) {
					f.SetValue(self, FindComponent(root, self, f));
				}
				else {
					throw new SerializationException($"Field has type {type.Name}, which is neither GameObject nor Component-derived");
				}
			}
		}

		static Component FindComponent(GameObject root, object ui, FieldInfo field) {
			var comp = FindGameObject(root, ui, field).NullChain(go => go.GetComponent(field.FieldType));
			if (comp == null && !IsOptional(field)) {
				throw new NullReferenceException($"{field.FieldType} component not found in {root.name}: {field.Name}");
			}
			return comp;
		}

		static GameObject FindGameObject(GameObject root, object ui, FieldInfo field) {
			var go = FindTransform(root.transform, ui, field.Name).NullChain(t => t.gameObject);
			if (go == null && !IsOptional(field)) {
				throw new NullReferenceException($"GameObject not found in {root.name}: {field.Name}");
			}
			return go;
		}

		/// <summary>
		/// Searches in this order: a direct match through root.Find, then a match under each child,
		/// then a recursive search of each child's subtree. When names repeat, the first match in
		/// that order wins.
		/// </summary>
		static Transform FindTransform(Transform root, object ui, string name) {
			var found = root.Find(name);
			if (found == null) {
				found = root.Children().Select(t => t.Find(name)).FirstOrDefault(t => t != null)
					?? root.Children().Select(t => FindTransform(t, ui, name)).FirstOrDefault(t => t != null);
			}
			return found;
		}

		static bool IsOptional(FieldInfo field) {
			return field.GetCustomAttributesX(typeof(Optional), false).Length > 0;
		}
	}
}
