using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Shows downloaded textures: as a new sprite, or on an existing object turned into a plain
    /// textured quad.
    /// </summary>
    public static class RenderUtils
    {
        /// <summary>
        /// A new object with a renderer of type T showing the whole texture (one unit per pixel,
        /// centred), drawn on the sorting layer and order of template when one is given.
        /// </summary>
        public static T CreateSpriteFromTexture<T>(Texture2D texture, Renderer template) where T : Renderer
        {
            var renderer = new GameObject(texture.name).AddComponent<T>();
            var spriteRenderer = renderer as SpriteRenderer;
            if (spriteRenderer != null)
                spriteRenderer.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1f);
            else
                renderer.material.mainTexture = texture;
            if (template != null)
            {
                renderer.sortingLayerName = template.sortingLayerName;
                renderer.sortingOrder = template.sortingOrder;
            }
            return renderer;
        }

        /// <summary>
        /// Puts the texture on the renderer's material.
        /// </summary>
        public static void CreateSpriteFromTexture(Texture texture, Renderer renderer)
        {
            renderer.material.mainTexture = texture;
        }

        /// <summary>
        /// Replaces the object's sprite with a unit quad mesh (centred, size 1 x 1) so that any
        /// texture can be shown on it; its sorting is kept.
        /// </summary>
        public static void ConvertToQuadMesh(GameObject go)
        {
            string layer = go.GetSortingLayer();
            int order = go.GetSortingOrder();
            var sprite = go.GetComponent<tk2dBaseSprite>();
            if (sprite != null)
                Object.DestroyImmediate(sprite);
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
            mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
            mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            go.GetOrAddComponent<MeshFilter>().mesh = mesh;
            var renderer = go.GetOrAddComponent<MeshRenderer>();
            renderer.sortingLayerName = layer;
            renderer.sortingOrder = order;
        }
    }
}
