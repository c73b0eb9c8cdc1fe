using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.UI;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Places the active children in equal cells sized to the largest child. Horizontal rows fill
    /// left to right and wrap downwards after MaxCols cells; vertical ones fill top to bottom and
    /// wrap to the right. Mode anchors the block: Horizontal from the left edge, Vertical from the
    /// top edge, Free centred.
    /// </summary>
    public class GridLayout : MonoBehaviour
    {
        public enum Orientation
        {
            Vertical,
            Horizontal
        }

        public Orientation RowOrientation = Orientation.Horizontal;
        public UITypes.ScrollDirection Mode = UITypes.ScrollDirection.Free;
        [Tooltip("Cells per row (per column when vertical); 0 or less never wraps")]
        public int MaxCols;
        public float RowSpacing;
        public float ColSpacing;

        bool layoutPending;
        Action onLayoutLater;

        public void Layout(Action onFinished = null)
        {
            List<Transform> cells = new List<Transform>();
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    cells.Add(child);
                }
            }

            if (cells.Count > 0)
            {
                Vector3 scale = transform.lossyScale;
                Vector2 cellSize = Vector2.zero;
                Vector3[] centerOffsets = new Vector3[cells.Count];
                for (int i = 0; i < cells.Count; i++)
                {
                    Bounds bounds = cells[i].GetMaxBounds();
                    cellSize.x = Mathf.Max(cellSize.x, bounds.size.x / Mathf.Abs(scale.x));
                    cellSize.y = Mathf.Max(cellSize.y, bounds.size.y / Mathf.Abs(scale.y));
                    centerOffsets[i] = transform.InverseTransformPoint(bounds.center) - cells[i].localPosition;
                }

                int perLine = MaxCols > 0 ? MaxCols : cells.Count;
                int lines = (cells.Count + perLine - 1) / perLine;
                bool horizontal = RowOrientation == Orientation.Horizontal;
                int cols = horizontal ? Mathf.Min(perLine, cells.Count) : lines;
                int rows = horizontal ? lines : Mathf.Min(perLine, cells.Count);
                float stepX = cellSize.x + ColSpacing;
                float stepY = cellSize.y + RowSpacing;
                float width = cols * stepX - ColSpacing;
                float height = rows * stepY - RowSpacing;

                // Centre of the first cell.
                float startX = Mode == UITypes.ScrollDirection.Horizontal ? cellSize.x / 2 : (cellSize.x - width) / 2;
                float startY = Mode == UITypes.ScrollDirection.Vertical ? -cellSize.y / 2 : (height - cellSize.y) / 2;

                for (int i = 0; i < cells.Count; i++)
                {
                    int line = i / perLine;
                    int slot = i % perLine;
                    int col = horizontal ? slot : line;
                    int row = horizontal ? line : slot;
                    Vector3 pos = new Vector3(startX + col * stepX, startY - row * stepY, 0) - centerOffsets[i];
                    cells[i].localPosition = new Vector3(pos.x, pos.y, cells[i].localPosition.z);
                }
            }

            if (onFinished != null)
            {
                onFinished();
            }
        }

        /// <summary>
        /// Lays out at the end of the frame (or once the object is active again), so children
        /// added or switched on meanwhile are counted.
        /// </summary>
        public void LayoutLater(Action onFinished = null)
        {
            layoutPending = true;
            onLayoutLater += onFinished;
        }

        /// <summary>
        /// Asks the grids below this one to lay out later, down to depth levels (-1: all).
        /// </summary>
        public void LayoutLaterChildren(int depth)
        {
            if (depth == 0)
            {
                return;
            }
            foreach (Transform child in transform)
            {
                GridLayout grid = child.GetComponent<GridLayout>();
                if (grid != null)
                {
                    grid.LayoutLater();
                    grid.LayoutLaterChildren(depth - 1);
                }
            }
        }

        void LateUpdate()
        {
            if (layoutPending)
            {
                layoutPending = false;
                Action onFinished = onLayoutLater;
                onLayoutLater = null;
                Layout(onFinished);
            }
        }
    }
}
