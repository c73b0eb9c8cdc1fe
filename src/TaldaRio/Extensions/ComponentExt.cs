/*
 * Adds null-tolerant checks, component lookup, bounds gathering, render sorting and recolouring to
 * Unity objects; many Component overloads just forward to the GameObject version through
 * comp.gameObject. GetMaxBounds starts from an empty total and lets AddBounds walk the hierarchy
 * depth-first, growing one box from every enabled renderer. It skips inactive children, children
 * named in the ignore list and children carrying the private IgnoreBoundsTag, which
 * SetIgnoreBounds adds or removes. The sorting getters read the first renderer found on the object
 * or below it. The plain setters change only the object's own renderer, while the Recursively
 * forms change every renderer below it, inactive ones included.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// GameObject and component helpers: validity, activity and visibility, components, bounds,
    /// render sorting (sorting layer and order of the renderers) and vertex colours.
    /// </summary>
    public static class ComponentExt
    {
        /// <summary>
        /// Chooses which channels SetVertexColor takes from the new colour; Mix applies the choice.
        /// </summary>
        public enum VertextColorMode
        {
            /// <summary>
            /// Keeps the current RGB and takes only the new alpha: current (1,0,0,1) with color
            /// (0,0,0,0.5) gives (1,0,0,0.5).
            /// </summary>
            OverrideOpacity,
            /// <summary>
            /// Takes the new RGB and keeps the current alpha: current (1,1,1,0.3) with color
            /// (0,0,1,1) gives (0,0,1,0.3).
            /// </summary>
            OverrideColorWithoutOpacity
        }

        // Marks a transform whose bounds are left out of its parent's max bounds.
        private sealed class IgnoreBoundsTag : MonoBehaviour
        {
        }

        #region Validity and activity

        public static GameObject GetGameObjectSafe(this Component comp)
        {
            // Unity's overloaded != also treats a destroyed component as null, so a destroyed
            // component gives null here instead of throwing.
            return comp != null ? comp.gameObject : null;
        }

        public static bool IsValid(this GameObject go)
        {
            return go != null;
        }

        public static bool ValidGameObject(this GameObject go)
        {
            return go != null;
        }

        /// <summary>
        /// True only when both the component and its GameObject pass Unity's null check.
        /// </summary>
        public static bool ValidGameObject(this Component comp)
        {
            return comp != null && comp.gameObject != null;
        }

        public static bool IsActive(this GameObject go)
        {
            // activeInHierarchy is false when any parent is inactive, even if the object itself is
            // set active.
            return go != null && go.activeInHierarchy;
        }

        public static bool IsActive(this Component comp)
        {
            return comp != null && comp.gameObject.activeInHierarchy;
        }

        public static void SetActive(this Component comp, bool isActive = true)
        {
            if (comp != null)
                comp.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Active and drawn: its renderer, if it has one, is enabled.
        /// </summary>
        public static bool IsVisible(this GameObject go)
        {
            // IsActive already handles a null object, so the renderer lookup below only runs on a
            // live object.
            if (!go.IsActive())
                return false;
            var renderer = go.GetComponent<Renderer>();
            // An object without a Renderer, such as an empty container, counts as visible.
            return renderer == null || renderer.enabled;
        }

        public static bool IsVisible(this Component comp)
        {
            return comp != null && comp.gameObject.IsVisible();
        }

        /// <summary>
        /// Shows or hides every renderer under the object (a sprite: only its own, so a remote image laid
        /// over it as a child stays shown); the objects stay active.
        /// </summary>
        public static void SetVisible(this Component comp, bool visible = true)
        {
            // The true argument includes renderers on inactive children, so they already have the
            // new state when they are activated. For a tk2dBaseSprite, only the renderers on the
            // sprite's own object are touched.
            foreach (var renderer in comp is tk2dBaseSprite ? comp.GetComponents<Renderer>() : comp.GetComponentsInChildren<Renderer>(true))
                renderer.enabled = visible;
        }

        public static bool isPlayingSafe(this AudioSource source)
        {
            return source != null && source.isPlaying;
        }

        #endregion

        #region Components

        public static T GetOrAddComponent<T>(this GameObject go) where T : Component
        {
            var comp = go.GetComponent<T>();
            // A component is added only when the lookup finds none, so repeated calls return the
            // same instance.
            return comp != null ? comp : go.AddComponent<T>();
        }

        public static T GetOrAddComponent<T>(this Component comp) where T : Component
        {
            return comp.gameObject.GetOrAddComponent<T>();
        }

        #endregion

        #region Bounds

        /// <summary>
        /// World bounds of the object's own renderer (empty at its position when it has none).
        /// </summary>
        public static Bounds GetBounds(this GameObject go)
        {
            var renderer = go.GetComponent<Renderer>();
            // Without a renderer, the result is a zero-size box centred on the transform position.
            return renderer != null ? renderer.bounds : new Bounds(go.transform.position, Vector3.zero);
        }

        /// <summary>
        /// Size of the object's max bounds.
        /// </summary>
        public static Vector3 GetSize(this GameObject go)
        {
            // Unlike GetBounds, this includes the active children.
            return go.GetMaxBounds().size;
        }

        public static Bounds GetBounds(this Component comp)
        {
            return comp.gameObject.GetBounds();
        }

        /// <summary>
        /// Bounds of the object and all its active children together, leaving out the children
        /// named in ignore and those marked with SetIgnoreBounds.
        /// </summary>
        public static Bounds GetMaxBounds(this GameObject go, params string[] ignore)
        {
            // The total stays null until the first enabled renderer is found, so an empty starting
            // box never stretches the result toward the object's position. When nothing is found,
            // a zero-size box at the position is returned.
            Bounds? total = null;
            AddBounds(go.transform, ignore, ref total);
            return total ?? new Bounds(go.transform.position, Vector3.zero);
        }

        public static Bounds GetMaxBounds(this Component comp, params string[] ignore)
        {
            return comp.gameObject.GetMaxBounds(ignore);
        }

        /// <summary>
        /// Visits the object's own renderer first, then each child in transform order. The same
        /// total is passed by ref, so every level grows one shared box.
        /// </summary>
        private static void AddBounds(Transform t, string[] ignore, ref Bounds? total)
        {
            var renderer = t.GetComponent<Renderer>();
            // A disabled renderer, for example one hidden by SetVisible(false), adds nothing, but
            // its children are still visited.
            if (renderer != null && renderer.enabled)
            {
                if (total.HasValue)
                {
                    // Bounds is a struct, so it is copied out, encapsulated and written back;
                    // calling Encapsulate on total.Value would change only a temporary copy.
                    var b = total.Value;
                    b.Encapsulate(renderer.bounds);
                    total = b;
                }
                else
                {
                    total = renderer.bounds;
                }
            }
            foreach (Transform child in t)
            {
                // The root's own activity is never checked; an inactive child cuts off its whole
                // subtree. Ignored names are matched exactly and case-sensitively against the
                // child names at every depth.
                if (child.gameObject.activeSelf && !child.HasIgnoreBounds() && (ignore == null || !ignore.Contains(child.name)))
                    AddBounds(child, ignore, ref total);
            }
        }

        public static Bounds GetScaledBounds(this Component comp, float scale)
        {
            var b = comp.gameObject.GetBounds();
            // Scales the size about the centre: size (2,4,0) with scale 0.5 gives (1,2,0) at the
            // same centre.
            return new Bounds(b.center, b.size * scale);
        }

        public static Bounds GetScaledMaxBounds(this Component comp, float scale)
        {
            var b = comp.gameObject.GetMaxBounds();
            return new Bounds(b.center, b.size * scale);
        }

        public static bool HasIgnoreBounds(this Transform t)
        {
            return t.GetComponent<IgnoreBoundsTag>() != null;
        }

        public static void SetIgnoreBounds(this Component comp, bool ignore)
        {
            // The tag is added or destroyed only when its state differs, so two calls with the
            // same value keep at most one tag. Destroy takes effect at the end of the frame, so
            // HasIgnoreBounds still finds the tag until then.
            var tag = comp.GetComponent<IgnoreBoundsTag>();
            if (ignore && tag == null)
                comp.gameObject.AddComponent<IgnoreBoundsTag>();
            else if (!ignore && tag != null)
                UnityEngine.Object.Destroy(tag);
        }

        #endregion

        #region Sorting

        private static Renderer FirstRenderer(GameObject go)
        {
            // The object's own renderer is preferred; otherwise the first renderer below it is
            // used, inactive ones included. A null object gives null.
            return go == null ? null : go.GetComponent<Renderer>() ?? go.GetComponentInChildren<Renderer>(true);
        }

        /// <summary>
        /// Sorting order of the object's renderer (or its first child renderer); 0 without one.
        /// </summary>
        public static int GetSortingOrder(this GameObject go)
        {
            var renderer = FirstRenderer(go);
            return renderer != null ? renderer.sortingOrder : 0;
        }

        public static int GetSortingOrder(this Component comp)
        {
            // GetGameObjectSafe lets a null component reach FirstRenderer's null check, which
            // gives 0.
            return comp.GetGameObjectSafe().GetSortingOrder();
        }

        /// <summary>
        /// Sorting layer name of the object's renderer (or its first child renderer); empty
        /// without one.
        /// </summary>
        public static string GetSortingLayer(this GameObject go)
        {
            var renderer = FirstRenderer(go);
            return renderer != null ? renderer.sortingLayerName : string.Empty;
        }

        public static string GetSortingLayer(this Component comp)
        {
            return comp.GetGameObjectSafe().GetSortingLayer();
        }

        public static int GetParentSortingOrder(this GameObject go)
        {
            var parent = go.transform.parent;
            // When the parent has no renderer of its own, the first renderer under the parent is
            // used, and that may be this object's.
            return parent != null ? parent.gameObject.GetSortingOrder() : 0;
        }

        public static string GetParentSortingLayer(this GameObject go)
        {
            var parent = go.transform.parent;
            return parent != null ? parent.gameObject.GetSortingLayer() : string.Empty;
        }

        public static int GetLowestSortingOrderInChildren(this GameObject go)
        {
            var renderers = go.GetComponentsInChildren<Renderer>(true);
            // Takes the minimum over all renderers below the object, inactive ones included:
            // orders 3, -2 and 5 give -2. Without renderers the result is 0.
            return renderers.Length > 0 ? renderers.Min(r => r.sortingOrder) : 0;
        }

        public static int GetLowestSortingOrderInChildren(this Component comp)
        {
            return comp.gameObject.GetLowestSortingOrderInChildren();
        }

        public static void SetSortingOrder(this GameObject go, int order)
        {
            // Only the object's own renderer changes, and its children keep their orders; use the
            // Recursively form to change the whole tree.
            var renderer = go.GetComponent<Renderer>();
            if (renderer != null)
                renderer.sortingOrder = order;
        }

        public static void SetSortingOrder(this Component comp, int order)
        {
            comp.gameObject.SetSortingOrder(order);
        }

        public static void SetSortingLayer(this GameObject go, string layer)
        {
            var renderer = go.GetComponent<Renderer>();
            if (renderer != null)
                renderer.sortingLayerName = layer;
        }

        public static void SetSortingLayer(this Component comp, string layer)
        {
            comp.gameObject.SetSortingLayer(layer);
        }

        public static void SetSortingOrderRecursively(this GameObject go, int order)
        {
            // Every renderer below the object gets the same order, which erases any ordering
            // between them.
            foreach (var renderer in go.GetComponentsInChildren<Renderer>(true))
                renderer.sortingOrder = order;
        }

        public static void SetSortingOrderRecursively(this Component comp, int order)
        {
            comp.gameObject.SetSortingOrderRecursively(order);
        }

        public static void SetSortingLayerRecursively(this GameObject go, string layer)
        {
            foreach (var renderer in go.GetComponentsInChildren<Renderer>(true))
                renderer.sortingLayerName = layer;
        }

        public static void SetSortingLayerRecursively(this Component comp, string layer)
        {
            comp.gameObject.SetSortingLayerRecursively(layer);
        }

        /// <summary>
        /// Moves every renderer under the object incBy places up the sorting order (only those
        /// passing the filter, when one is given).
        /// </summary>
        public static void IncSortingOrderRecursively(this GameObject go, int incBy, Func<Renderer, bool> filter = null)
        {
            // Keeps the relative offsets: orders 1 and 3 with incBy 10 become 11 and 13. A
            // negative incBy moves them down.
            foreach (var renderer in go.GetComponentsInChildren<Renderer>(true))
            {
                if (filter == null || filter(renderer))
                    renderer.sortingOrder += incBy;
            }
        }

        public static void IncSortingOrderRecursively(this Component comp, int incBy, Func<Renderer, bool> filter = null)
        {
            comp.gameObject.IncSortingOrderRecursively(incBy, filter);
        }

        #endregion

        /// <summary>
        /// Recolours the object's sprite or text: only its opacity, or only its colour keeping
        /// the opacity.
        /// </summary>
        public static void SetVertexColor(this GameObject go, Color color, VertextColorMode mode)
        {
            // The three component kinds are checked separately, so an object carrying more than
            // one of them has each recoloured.
            var sprite = go.GetComponent<tk2dBaseSprite>();
            if (sprite != null)
                sprite.color = Mix(sprite.color, color, mode);
            var text = go.GetComponent<tk2dTextMesh>();
            if (text != null)
                text.color = Mix(text.color, color, mode);
            var spriteRenderer = go.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
                spriteRenderer.color = Mix(spriteRenderer.color, color, mode);
        }

        private static Color Mix(Color current, Color color, VertextColorMode mode)
        {
            return mode == VertextColorMode.OverrideOpacity
                ? new Color(current.r, current.g, current.b, color.a)
                : new Color(color.r, color.g, color.b, current.a);
        }
    }
}
