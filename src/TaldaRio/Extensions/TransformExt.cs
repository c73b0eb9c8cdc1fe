/*
 * Arranges and walks the Unity transform hierarchy. AppendChild parents a child and moves it to
 * the front or back. AppendChildExt builds on it by finding the new child's neighbor and handing
 * that neighbor's local position to GetNextChildPositionExt, which steps along an axis by both
 * objects' bound extents plus padding. Children, Parents and GetGameObjects enumerate the
 * hierarchy. The opacity and color setters use GetGameObjects's per-object callback to reach every
 * object under a component.
 */
using UnityEngine;
using TaldaRio.UI;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace TaldaRio.Extensions {

	public static class TransformExt {

		/// <summary>
		/// Order depends on last. With false, each child moves to the front in turn, so [A, B, C]
		/// ends up as C, B, A ahead of the existing children.
		/// </summary>
		public static void AddChildren(this Transform transform, GameObject[] children, bool last = true) {
			foreach (GameObject child in children) {
				AppendChild(transform, child, last);
			}
		}

		public static void AddChildren(this Transform transform, Component[] children, bool last = true) {
			foreach (Component child in children) {
				AppendChild(transform, child.gameObject, last);
			}
		}

		public static void AppendChild(this Transform transform, GameObject child, bool last = true) {
			// Assigning parent keeps the child's world position, so its local position changes;
			// AppendChildExt overwrites that afterwards.
			child.transform.parent = transform;
			if (last) {
				child.transform.SetAsLastSibling();
			} else {
				child.transform.SetAsFirstSibling();
			}
		}

		public static void AppendChildExt(this Transform transform, GameObject child, Vector2 axis, Vector2? padding = null, bool last = true) {
			AppendChild(transform, child, last);
			// This picks the neighbor's index after the append. It is -1 when the new child is
			// alone, 1 when the child went first (the old first child now sits at 1), and
			// otherwise childCount - 2; for example, 4 children after appending last gives index
			// 2.
			int childLoc = transform.childCount <= 1 ? -1  : (!last ? 1 : transform.childCount - 2);
			var prev = childLoc == -1 ? null : transform.GetChild(childLoc);
			// The returned Vector2 widens to a Vector3 with z = 0, so the child's local z is
			// reset.
			child.transform.localPosition = transform.GetNextChildPositionExt(prev, child, axis,
				prev == null ? Vector3.zero : prev.localPosition, padding, last);
		}

		public static Vector2 GetNextChildPositionExt(
					this Transform transform,
					Transform prev,
					GameObject child,
					Vector2 axis,
					Vector3 prevLocalPosition,
					Vector2? padding = null,
					bool last = true) {
			var prevPosition = prev == null ? Vector3.zero : prev.position;
			var prevBounds = prev == null ? new Bounds(Vector3.zero, Vector3.zero) :
				prev.GetMaxBounds();
			var childBounds = child.GetMaxBounds();

			var prevExtent = 	(Vector2)prevBounds.extents;
			var childExtent = (Vector2)childBounds.extents;

			Vector2 prevCenterDelta = (Vector2)prevBounds.center - (Vector2)prevPosition;
			Vector2 childCenterDelta = (Vector2)childBounds.center - (Vector2)child.transform.position;

			// Appending last steps in the negative direction of axis; prepending steps in the
			// positive direction.
			axis *= last ? -1 : 1;
			// Padding applies only when a neighbor exists. A lone child is offset from zero by
			// just its own extent and center offset.
			Vector2 prevPadding = prev == null ? Vector2.zero :  
				(padding.HasValue ? padding.Value : Vector2.zero);
			Vector2 prevLocal = prev == null ? Vector2.zero : 
				(Vector2)prevLocalPosition;

			foreach (var dim in Utils.GetValues<TaldaRio.UI.UITypes.Axis2D>()) {
				int d = (int)dim;
				// Only nonzero axis components move; the other coordinate stays at the neighbor's.
				// Example: axis (0,1), last, neighbor y 0, y extents 1 and 0.5, padding 0.2 and no
				// center offsets give y = -(0.2 + 1 + 0.5) = -1.7. Axis2D values index the
				// Vector2, so they must be 0 or 1.
				if (axis[d] != 0f) {
					prevLocal[d] = prevLocal[d] + axis[d] * (
						prevPadding[d] +
						prevExtent[d]+childExtent[d] - prevCenterDelta[d] + childCenterDelta[d]);
				}
			}
			return prevLocal;
		}

		public static void ResetChildPositions(this Transform transform, bool recursive = false) {
			// Each direct child's world position, not its local one, is zeroed; with recursive,
			// every descendant is zeroed too.
			foreach (Transform child in transform) {
				child.position = Vector3.zero;
				if (recursive) {
					child.ResetChildPositions(true);
				}
			}
		}

		public static IEnumerable<Transform> Children(this Transform transform) {
			// The enumeration is lazy and rereads childCount on each step, so adding or removing
			// children mid-loop changes what is yielded.
			for (var i = 0; i < transform.childCount; ++i) {
				yield return transform.GetChild(i);
			}
		}

		public static IEnumerable<Transform> ActiveChildren(this Transform transform) {
			// activeSelf checks only each child's own flag, so children under an inactive parent
			// still count.
			return transform.Children().Where(t => t.gameObject.activeSelf);
		}

		public static IEnumerable<Transform> ActiveChildrenWithBounds(this Transform transform) {
			return transform.Children().Where(t => t.gameObject.activeSelf && !t.HasIgnoreBounds());
		}

		public static IEnumerable<Transform> Parents(this Transform transform) {
			var parent = transform.parent;
			// Parents are yielded nearest first, up to the root; a root transform yields nothing.
			if (parent != null) {
				yield return parent;
				foreach (Transform grandpa in parent.Parents()) {
					yield return grandpa;
				}
			}
		}

		public static void SetActiveAllChildren(this Transform transform, bool active) {
			foreach (Transform child in transform.Children()) {
				child.gameObject.SetActive(active);
			}
		}

		public static Vector2 ComputeScale(this Transform transform) {
			// Local x and y scales are multiplied up the chain, ignoring rotation and z. For
			// example, local 2, parent 0.5 and grandparent 3 give 3.
			var ret = (Vector2)(transform.localScale);

			foreach (var parentTrans in transform.Parents()) {
				ret.x = ret.x * parentTrans.localScale.x;
				ret.y = ret.y * parentTrans.localScale.y;
			}
			return ret;
		}


		public static void SetPositionX(this Transform t, float x) {
			// These setters work in world space, rebuilding position and keeping the other two
			// coordinates.
			t.position = new Vector3(x, t.position.y, t.position.z);
		}

		public static void IncPositionX(this Transform t, float x) {
			t.position = new Vector3(t.position.x + x, t.position.y, t.position.z);
		}

		public static void SetPositionY(this Transform t, float y) {
			t.position = new Vector3(t.position.x, y, t.position.z);
		}

		public static void IncPositionY(this Transform t, float y) {
			t.position = new Vector3(t.position.x, t.position.y + y, t.position.z);
		}

		public static void SetParent(this Transform t, Transform parent) {
			t.parent = parent;
		}

		public static void SetParent(this Transform t, GameObject parent) {
			t.SetParent(parent.transform);
		}

		public static void SetParent(this Transform t, Component parent) {
			t.SetParent(parent.transform);
		}

		public static void SetParent(this GameObject go, Transform parent) {
			go.transform.SetParent(parent);
		}

		public static void SetParent(this GameObject go, GameObject parent) {
			go.transform.SetParent(parent.transform);
		}

		public static void SetParent(this GameObject go, Component parent) {
			go.transform.SetParent(parent.transform);
		}

		public static void SetParent(this Component comp, Transform parent) {
			comp.transform.SetParent(parent);
		}

		public static void SetParent(this Component comp, GameObject parent) {
			comp.transform.SetParent(parent.transform);
		}

		public static void SetParent(this Component comp, Component parent) {
			comp.transform.SetParent(parent.transform);
		}


		public static List<GameObject> GetGameObjects(this Component root, bool activeOnly = false,
				System.Action<GameObject> onAdded = null) {
			return root.GetGameObjectSafe().GetGameObjects(activeOnly, onAdded);
		}

		public static List<GameObject> GetGameObjects(this GameObject root, bool activeOnly = false,
				System.Action<GameObject> onAdded = null) {
			var list = new List<GameObject>();
			root.GetGameObjectsInternal(ref list, activeOnly, onAdded);
			return list;
		}

		private static void GetGameObjectsInternal(this GameObject root, ref List<GameObject> l,
				bool activeOnly = false, System.Action<GameObject> onAdded = null) {
			// The walk is depth-first with each parent before its children. An object that fails
			// the test is skipped along with its whole subtree, and onAdded runs before an
			// object's children are visited.
			if (root.IsValid() && (!activeOnly || root.IsActive())) {
				l.Add(root);
				onAdded.SafeInvoke(root);
				foreach (Transform child in root.transform) {
					child.GetGameObjectSafe().GetGameObjectsInternal(ref l, activeOnly, onAdded);
				}
			}
		}

		// Opacity
		public static void SetCompOpacity(this Component root, float opacity) {
			// Input is clamped, so 1.4 becomes 1 and -0.2 becomes 0. The RGB zeros ride along, and
			// the mode decides what SetVertexColor takes from this color. Inactive objects change
			// as well.
			opacity = Mathf.Clamp01(opacity);
			var newColor = new Color(0f, 0f, 0f, opacity);

			root.GetGameObjects(activeOnly: false, onAdded: (go) => {
				go.SetVertexColor(newColor, ComponentExt.VertextColorMode.OverrideOpacity);
			});

		}

		public static void SetCompColor(this Component root, Color color) {

			root.GetGameObjects(activeOnly: false, onAdded: (go) => {
				go.SetVertexColor(color, ComponentExt.VertextColorMode.OverrideColorWithoutOpacity);
			});

		}

	}

}
