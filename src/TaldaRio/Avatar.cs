using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Player picture: the image is downloaded (from the avatar server for a player id, or from a
    /// url) into an "AvatarImage" quad under this button, scaled, placed and sorted as asked.
    /// </summary>
    public class Avatar : Button
    {
        GameObject image;

        public void InitImage(long talsavikId, float scaleX, float scaleY, float z, Vector3 pos, string sortingLayer = null, int order = 0, Action<bool, GameObject> onCompleted = null)
        {
            LoadImage(AvatarRemoteSprite.GenerateResourceURL(talsavikId, AvatarRemoteSprite.AvatarType.MediumAvatar), scaleX, scaleY, z, pos, sortingLayer, order, onCompleted);
        }

        /// <summary>
        /// size is the picture size asked of the server (width and height); listIndex is the row
        /// of the list showing it.
        /// </summary>
        public void InitImage(string url, float scaleX, float scaleY, float z, Vector3 pos, string sortingLayer, int order, int size, int listIndex)
        {
            var queryStrings = new Dictionary<string, object> { { "width", size.ToString() }, { "height", size.ToString() } };
            LoadImage(url.BuildURL(queryStrings, false), scaleX, scaleY, z, pos, sortingLayer, order, null);
        }

        /// <summary>
        /// Drops the downloaded picture, back to the look of the prefab.
        /// </summary>
        public void ResetState()
        {
            Utils.Destroy(image);
            image = null;
        }

        void LoadImage(string url, float scaleX, float scaleY, float z, Vector3 pos, string sortingLayer, int order, Action<bool, GameObject> onCompleted)
        {
            if (image == null)
            {
                image = new GameObject("AvatarImage");
                image.transform.parent = transform;
                image.AddComponent<MeshFilter>();
                image.AddComponent<MeshRenderer>();
            }
            image.transform.localPosition = new Vector3(pos.x, pos.y, z);
            image.transform.localScale = new Vector3(scaleX, scaleY, 1f);

            Renderer imageRenderer = image.GetComponent<Renderer>();
            if (sortingLayer != null)
            {
                imageRenderer.sortingLayerName = sortingLayer;
            }
            imageRenderer.sortingOrder = order;

            DownloadImage(url, image, DownloadController.CacheType.ExpireTime, null, new Vector2(scaleX, scaleY), onCompleted);
        }
    }
}
