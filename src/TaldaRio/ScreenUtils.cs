using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// The game camera and the screen: its extents in world units, shape, size class and the
    /// art resolution (tk2d platform) in use.
    /// </summary>
    public static class ScreenUtils
    {
        /// <summary>
        /// The object holding the game's camera: the tk2d camera of the scene, else the main
        /// camera.
        /// </summary>
        public static GameObject GetGameCamera()
        {
            var tk2d = Object.FindObjectOfType<tk2dCamera>();
            if (tk2d != null)
                return tk2d.gameObject;
            var camera = Camera.main;
            return camera != null ? camera.gameObject : null;
        }

        private static tk2dCamera GetTk2dCamera()
        {
            var go = GetGameCamera();
            return go != null ? go.GetComponent<tk2dCamera>() : null;
        }

        /// <summary>
        /// What the camera shows, in world units.
        /// </summary>
        public static Rect GetScreenRect()
        {
            var camera = GetTk2dCamera();
            return camera != null ? camera.ScreenExtents : new Rect(0f, 0f, Screen.width, Screen.height);
        }

        /// <summary>
        /// What the camera shows at the resolution the screens were made for.
        /// </summary>
        public static Rect GetNativeScreenRect()
        {
            var camera = GetTk2dCamera();
            return camera != null ? camera.NativeScreenExtents : GetScreenRect();
        }

        /// <summary>
        /// The listed aspect ratio nearest to aspect (width / height).
        /// </summary>
        public static ScreenAspectRatio GetAspectRatio(float aspect)
        {
            var ratios = new[] { 16f / 9f, 16f / 10f, 3f / 2f, 4f / 3f, 3f / 4f };
            var result = ScreenAspectRatio.Unknown;
            float best = 0.05f;
            for (int i = 0; i < ratios.Length; i++)
            {
                if (Mathf.Abs(aspect - ratios[i]) < best)
                {
                    best = Mathf.Abs(aspect - ratios[i]);
                    result = (ScreenAspectRatio)i;
                }
            }
            return result;
        }

        /// <summary>
        /// Screens nearer to 4:3 than to 16:9 (tablets mostly).
        /// </summary>
        public static bool IsSquareDevice()
        {
            float aspect = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
            return aspect < (4f / 3f + 16f / 9f) * 0.5f;
        }

        /// <summary>
        /// A screen diagonal of 7 inches or more (unknown dpi: decided by the shape).
        /// </summary>
        public static bool IsTabletDevice()
        {
            if (Screen.dpi <= 0f)
                return IsSquareDevice();
            float inches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
            return inches >= 7f;
        }

        /// <summary>
        /// The tk2d art resolution in use: "1x", "2x" or "4x".
        /// </summary>
        public static string CurrentScreenTk2dPlatform()
        {
            return string.IsNullOrEmpty(tk2dSystem.CurrentPlatform) ? "1x" : tk2dSystem.CurrentPlatform;
        }

        /// <summary>
        /// The resolution folder of the downloaded static art (same as the tk2d one).
        /// </summary>
        public static string CurrentScreenStaticResourcesPlatform()
        {
            return CurrentScreenTk2dPlatform();
        }

        /// <summary>
        /// Scale that makes art made for the native screen cover the current one.
        /// </summary>
        public static float GetLoadingScreenSizeMultiplier()
        {
            Rect native = GetNativeScreenRect();
            Rect current = GetScreenRect();
            if (native.width <= 0f || native.height <= 0f)
                return 1f;
            return Mathf.Max(current.width / native.width, current.height / native.height);
        }

        /// <summary>
        /// The screen margins (left, top, right, bottom, in pixels) around the box as the camera
        /// sees it.
        /// </summary>
        public static Vector4 GetScreenMarginsFromBox(Transform box, Camera camera)
        {
            Bounds bounds = box.gameObject.GetMaxBounds();
            Vector3 min = camera.WorldToScreenPoint(bounds.min);
            Vector3 max = camera.WorldToScreenPoint(bounds.max);
            return new Vector4(min.x, Screen.height - max.y, Screen.width - max.x, min.y);
        }
    }
}
