/*
 * Shrinks a tk2d text mesh so that changed text fits the box its first text occupied. Awake
 * measures the reference text, which is LabelText if set and otherwise the mesh text, and
 * registers for updates. HandleUpdate acts only when the mesh text differs from the last value
 * seen, and it rescales from the initial scale rather than from the current one.
 */
using TaldaRio.UI;
using static TaldaRio.UI.UITypes;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    [ExecuteInEditMode]
    public class ScaleableLabel : MonoBehaviour, IUpdateHandler
    {
        private tk2dTextMesh textMesh;
        private string oldText;
        private Bounds initialBounds;
        private Vector2 initialScale;
        private float initialAspectRatio;

        /// <summary>
        /// When set, replaces the mesh text as the reference for the initial size.
        /// </summary>
        [HideInInspector]
        public string LabelText;

        /// <summary>
        /// When true, the label is never scaled above its initial scale, so it can only shrink.
        /// </summary>
        public bool InitialScaleIsMin = true;

        private void Awake()
        {
            textMesh = GetComponent<tk2dTextMesh>();
            if (textMesh != null)
            {
                var text = string.IsNullOrEmpty(LabelText) ? textMesh.text : LabelText;
                if (!string.IsNullOrEmpty(text))
                {
                    initialBounds = textMesh.GetEstimatedMeshBoundsForString(text);
                    initialAspectRatio = initialBounds.size.x / initialBounds.size.y;
                    initialScale = textMesh.scale;                   
                    // Registered only when there is reference text to measure.
                    GameController.RegisterUpdateCallback(this, false, false);
                }
            }
        }

        private void Start()
        {
            // Disables the component when there is no mesh or its text is null.
            enabled = (textMesh != null && textMesh.text != null);
        }

        private void OnDestroy()
        {
            GameController.UnregisterUpdateCallback(this);
        }
        public void HandleUpdate()
        {
            if (textMesh != null && textMesh.text != null && textMesh.text != oldText)
            {
                oldText = textMesh.text;

                if (!string.IsNullOrEmpty(textMesh.text))
                {
                    // Measures at the initial scale, so the result does not depend on the previous
                    // fit.
                    textMesh.scale = initialScale;
                    var textBounds = textMesh.GetEstimatedMeshBoundsForString(textMesh.text);

                    var aspectRatio = textBounds.size.x / textBounds.size.y;

                    float newWidth, newHeight = 0;

                    // Both branches yield the initial width and height, because the initial aspect
                    // is width over height. The fit scale is then the smaller ratio: an initial
                    // size of 4x1 and new text of 8x1 give scaleX 0.5 and scaleY 1, so the scale
                    // is 0.5.
                    if (initialAspectRatio < aspectRatio)
                    {
                        newHeight = initialBounds.size.y;
                        newWidth = newHeight * initialAspectRatio;
                    }
                    else
                    {
                        newWidth = initialBounds.size.x;
                        newHeight = newWidth / initialAspectRatio;
                    }

                    var scaleX = textBounds.size.x > 0 ? newWidth / textBounds.size.x : 0;
                    var scaleY = textBounds.size.y > 0 ? newHeight / textBounds.size.y : 0;
                    var scale = Mathf.Min(scaleX, scaleY);

                    var tmpScale = new Vector3(scale * initialScale.x, scale * initialScale.y, 1);

                    if (InitialScaleIsMin)
                    {
                        tmpScale.x = Mathf.Min(tmpScale.x, initialScale.x);
                        tmpScale.y = Mathf.Min(tmpScale.y, initialScale.y);
                    }

                    // A zero-size measurement yields a zero scale, which is not applied.
                    if (tmpScale.x > 0 && tmpScale.y > 0 && tmpScale.z > 0)
                    {
                        textMesh.scale = tmpScale;
                    }
                }
            }
        }

        public void HandleLateUpdate()
        { }

        public virtual int GetUpdateOrder() { return 0; }
        public virtual bool CanUpdate() { return this.ValidGameObject() && this.isActiveAndEnabled; }
    }
}
