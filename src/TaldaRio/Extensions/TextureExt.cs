using UnityEngine;

namespace TaldaRio.Extensions
{
    public static class TextureExt
    {
        /// <summary>
        /// Memory the texture's pixels take, in bytes (4 per pixel).
        /// </summary>
        public static long GetSize(this Texture2D texture)
        {
            return (long)texture.width * texture.height * 4;
        }
    }
}
