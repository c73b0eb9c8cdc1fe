/*
 * Keeps a tk2d sprite and/or tk2d text mesh on the same GameObject in step with four inspector
 * fields: color, scale, sorting layer and order in layer. Start reads the components' current
 * values into the public fields and copies them into the private Old fields, so the first Update
 * finds nothing to push. Each Update compares every public field with its Old copy and, only when
 * they differ, writes the value to the sprite through the Map extension and to the label, followed
 * by label.Commit(), then records it as the new Old value. ExecuteInEditMode makes this run in the
 * Unity editor as well as in play mode.
 */
#region

using TaldaRio.Extensions;
using UnityEngine;

#endregion

namespace TaldaRio
{
    [ExecuteInEditMode]
    public class Tk2dAnimationAdapter : MonoBehaviour
    {
        private Color colorOld = Color.white;
        private int orderInLayerOld;
        private Vector3 scaleOld = Vector3.one;
        private string sortingLayerOld = "UI";
        /// <summary>
        /// Public fields are the editable side; a change made at runtime or in the inspector
        /// reaches the components on the next Update.
        /// </summary>
        public Color color = Color.white;
        public int orderInLayer;
        public Vector3 scale = Vector3.one;
        public string sortingLayer = "UI";
        private tk2dBaseSprite sprite;
        private tk2dTextMesh label;

        private void Start()
        {
            sprite = GetComponent<tk2dBaseSprite>();
            label = GetComponent<tk2dTextMesh>();

            if (sprite != null)
            {
                color = sprite.color;
                scale = sprite.scale;
                sortingLayer = sprite.GetSortingLayer();
                orderInLayer = sprite.SortingOrder;
            }

            // When both components exist, this block runs second, so the label's values become the
            // starting state.
            if (label != null)
            {
                color = label.color;
                scale = label.scale;
                sortingLayer = label.GetSortingLayer();
                orderInLayer = label.SortingOrder;
            }

            colorOld = color;
            scaleOld = scale;
            sortingLayerOld = sortingLayer;
            orderInLayerOld = orderInLayer;
        }

        private void Update()
        {
            UpdateColor();
            UpdateScale();
            UpdateSortingLayer();
            UpdateSortingOrder();
        }

        private void UpdateColor()
        {
            if (colorOld != color)
            {
                sprite.Map(s => s.color = color);
                if (label != null)
                {
                    label.color = color;
                    label.Commit();
                }
                colorOld = color;
            }
        }

        private void UpdateScale()
        {
            if (scaleOld != scale)
            {
                sprite.Map(s => s.scale = scale);
                if (label != null)
                {
                    label.scale = scale;
                    label.Commit();
                }
                scaleOld = scale;
            }
        }

        private void UpdateSortingLayer()
        {
            if (sortingLayerOld != sortingLayer)
            {
                sprite.Map(s => s.gameObject.SetSortingLayer(sortingLayer));
                if (label != null)
                {
                    label.gameObject.SetSortingLayer(sortingLayer);
                    label.Commit();
                }
                sortingLayerOld = sortingLayer;
            }
        }

        private void UpdateSortingOrder()
        {
            if (orderInLayerOld != orderInLayer)
            {
                sprite.Map(s => s.SortingOrder = orderInLayer);
                if (label != null)
                {
                    label.SortingOrder = orderInLayer;
                    label.Commit();
                }
                orderInLayerOld = orderInLayer;
            }
        }
    }
}
