/*
 * Lays out cloned cell objects in a horizontally scrolling grid and keeps them ordered and culled.
 * BuildGrid clears old cells and spawns new ones, either from a pool or by instantiation.
 * InitializeGrid then waits for GridLayout to place them, records each slot's position and each
 * cell's index, and calls OnCellInit per cell. Sorting and visibility are requested by setting
 * flags through SortCells and RefreshCells, and both are carried out later in OnLateUpdate. Sorted
 * or restored cells are moved into the cached slot positions, so the slots stay fixed while the
 * cells occupying them change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using TaldaRio.Extensions;
using TaldaRio.UI;
using TaldaRio.UI.Behaviours;

namespace TaldaRio
{
    public class RowContainer : Node
    {
        /// <summary>
        /// Seconds between a SortCells request and the earliest frame on which the sort may run.
        /// </summary>
        public const float SORT_TIMEOUT = 2f;

        /// <summary>
        /// Passed to GridLayout as RowSpacing; ComputeExtents uses it for Width.
        /// </summary>
        public float MarginH = 10f;
        /// <summary>
        /// Passed to GridLayout as ColSpacing; ComputeExtents uses it for Height.
        /// </summary>
        public float MarginV = 10f;
        public float RowDisplacement = -0.25f;
        /// <summary>
        /// Rotation bounds in degrees about Z. Each is clamped toward zero when used, so the random
        /// range always contains 0: with 3 and 8, the range becomes 0 to 8.
        /// </summary>
        public float RotationMin = -4f;
        public float RotationMax = 4f;
        public int SpawnRate = 20;
        /// <summary>
        /// Added to the sorting order of this object and its children once layout finishes.
        /// </summary>
        public int SortingOrderOffet;
        /// <summary>
        /// A negative value leaves the pool off, so cells are instantiated and destroyed instead of
        /// pooled.
        /// </summary>
        public int InitialPoolSize = -1;

        public GameObject CellContent;

        /// <summary>
        /// Current order of cells; an index into this list is a slot whose position is stored in
        /// positionCache.
        /// </summary>
        public List<GameObject> Cells = new List<GameObject>();
        /// <summary>
        /// Snapshot of the order taken right after layout, used by ResetOrder.
        /// </summary>
        public List<GameObject> CellsInitial = new List<GameObject>();

        private GameObjectPool.Pool pool;

        public int Rows { get; private set; }
        public int Columns { get; private set; }
        public float Scale { get; private set; }
        public int CellCount { get; private set; }
        public Vector2 CellSize { get; private set; }
        public bool IsBuilding { get; private set; }
        public bool RefreshVisibilityPending { get; private set; }
        public bool SortPending { get; private set; }
        public ScrollPanel ScrollPanel { get; private set; }
        public ScrollSnap ScrollSnap { get; private set; }
        public ProceduralBounds ViewBounds { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }

        /// <summary>
        /// Start and length of the sub-range of Cells that PerformSortCells sorts; set to the whole
        /// list after layout.
        /// </summary>
        public int SortIndex;
        public int SortLength;

        /// <summary>
        /// Local position of each slot by index, captured after GridLayout places the cells.
        /// </summary>
        private Vector3[] positionCache = new Vector3[0];
        /// <summary>
        /// Maps each cell to its current slot index, and is rewritten after every sort or reset.
        /// </summary>
        private Dictionary<GameObject, int> indexCache = new Dictionary<GameObject, int>(); 

        public delegate void OnCellInitDelegate(GameObject cellContent, int col, int row, int pos);
        public OnCellInitDelegate OnCellInit;

        public delegate void OnInitFinishedDelegate();
        public OnInitFinishedDelegate OnInitFinished;

        public delegate int SortMethodDelegate(GameObject a, GameObject b);
        public SortMethodDelegate SortMethod;

        private CellSorter sorter = new CellSorter();
        private bool RowMajorOrder;
        public bool DeactivateOnHidden;
        /// <summary>
        /// Time.time after which a pending sort may run.
        /// </summary>
        private float nextSort;
        private float cameraWidth;
        private float cameraWidthHalf;

        /// <summary>
        /// Adapts SortMethod to IComparer; with no SortMethod set, every pair compares equal.
        /// </summary>
        private class CellSorter : IComparer<GameObject>
        {
            public RowContainer Owner;

            public int Compare(GameObject a, GameObject b)
            {
                return (Owner != null && Owner.SortMethod != null) ? Owner.SortMethod(a, b) : 0;
            }
        }

        /// <summary>
        /// Sets up the scroll panel and snap in a disabled state. The panel is enabled after a grid
        /// is built or through EnableScrollPanel, and snapping through EnableSnapScroll.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            DebugUtils.Assert(this.CellContent != null, "RowContainer ({0}) is missing it's 'CellContent'",
                                            this.GetGameObjectPath());
            sorter.Owner = this;

            var scrollZone = GetComponent<ScrollZone>();
            if (scrollZone != null)
            {
                PSLog.W(CommonLogCategories.UI, true)(PSLog.Format("Destroying deprecated ScrollZone"));
                UnityEngine.Object.DestroyImmediate(scrollZone);
            }
            ResetCellSize();
            ScrollPanel = gameObject.GetOrAddComponent<ScrollPanel>();
            ScrollPanel.OnPositionChanged += new Action<ScrollRegion, Vector2>(this.OnScrolled);
            ScrollPanel.Mode = TaldaRio.UI.UITypes.ScrollDirection.Horizontal;
            ScrollPanel.Limit = TaldaRio.UI.UITypes.ScrollLimitType.Elastic;
            ScrollPanel.PropagateTouchPassThrough = false;
            ScrollPanel.PropagateTouch = true;
            ScrollPanel.enabled = false;
            ViewBounds = ScrollPanel.View.GetComponent<ProceduralBounds>();
            ScrollSnap = gameObject.GetOrAddComponent<ScrollSnap>();
            ScrollSnap.AutoSnap = false;
            ScrollSnap.SnapOnDrag = false;
            ScrollSnap.enabled = false;
            cameraWidth = ScreenUtils.GetScreenRect().width;
            cameraWidthHalf = cameraWidth * 0.5f;
            GameController.RegisterUpdateCallback(this, true, false);

            // Keeps a pool already created by InitPool; otherwise a pool is created only when
            // InitialPoolSize is non-negative.
            pool = pool ?? (InitialPoolSize < 0 ? null :
                                PersistentSingleton<GameObjectPool, ReuseGameObject>.Instance.InitPool(CellContent,
                                    new GameObjectPool.PoolConfig(InitialPoolSize, -1, GameObjectPool.PoolBehaviorType.AutoGrow)));
        }

        /// <summary>
        /// Creates the pool once. Returns false and logs a warning when poolSize is negative or a
        /// pool already exists.
        /// </summary>
        public bool InitPool(int poolSize)
        {
            if (poolSize >= 0 && pool == null)
            {
                pool = PersistentSingleton<GameObjectPool, ReuseGameObject>.Instance.InitPool(CellContent,
                    new GameObjectPool.PoolConfig(poolSize, -1, GameObjectPool.PoolBehaviorType.AutoGrow));
                return true;
            }
            PSLog.W(CommonLogCategories.UI, true)(PSLog.Format("RowContainer {0} can not reinit pool because pool is disabled or alerady initialized", this.name));

            return false;
        }

        protected override void OnDie()
        {
            ScrollPanel.OnPositionChanged -= new Action<ScrollRegion, Vector2>(this.OnScrolled);
            ScrollPanel.enabled = false;

            Clear();
        }
    
        /// <summary>
        /// Walks backwards, returning each cell to the pool or destroying it, then empties every
        /// list and the index cache. CellCount and positionCache keep their values until the next
        /// BuildGrid.
        /// </summary>
        public void Clear()
        {
            for (var i = Cells.Count - 1; i >= 0; i--)
            {
                if (pool != null)
                {
                    pool.Return(Cells[i]);
                }
                else
                {
                    DestroyImmediate(Cells[i]);
                }
            }

            Cells.Clear();
            CellsInitial.Clear();
            indexCache.Clear();

            Rows = 0;
            Columns = 0;
            Scale = 1f;
        }

        /// <summary>
        /// Each cell is parented to the scroll content, scaled by the template's scale times Scale,
        /// and left inactive. That scale is also stored as the DefaultScale of every Node on the
        /// cell.
        /// </summary>
        private void SpawnCells(int cellsToSpawn)
        {
            // Centres the content on the view's bounds before any cells are attached.
            ScrollPanel.Content.transform.position = ScrollPanel.View.GetMaxBounds().center;

            for (var i = 0; i < cellsToSpawn; i++)
            {
                GameObject cell = null;
                if (pool != null)
                {
                    cell = pool.Request();
                }
                else
                {
                    cell = Instantiate(CellContent) as GameObject;
                }
                cell.transform.parent = ScrollPanel.Content;
                cell.transform.localScale = CellContent.transform.localScale * Scale;

                var nodes = cell.GetComponents<Node>();
                foreach (var node in nodes)
                {
                    node.DefaultScale = cell.transform.localScale;
                }

                cell.SetActive(false);

                Cells.Add(cell);
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch, and invalid input still clears the existing cells before
        /// reporting false. Columns is rounded up: 7 cells in 2 rows gives 4 columns, with one
        /// empty slot. onFinished(true) fires only after the layout callback completes.
        /// </summary>
        public void BuildGrid(int numCells, int rows = 2,
                               float scale = 1f,
                               Action<bool> onFinished = null)
        {
            Clear();

            if (rows <= 0 || numCells <= 0 || CellContent == null || OnCellInit == null)
            {
                if (onFinished != null)
                {
                    onFinished(false);
                }
                return;
            }

            // Scrolling stays off while building; the layout callback turns it back on.
            ScrollPanel.enabled = false;

            IsBuilding = true;
            CellCount = numCells;
            Scale = scale;
            Rows = rows;
            Columns = Mathf.CeilToInt((float)CellCount / rows);
            Array.Resize(ref positionCache, CellCount);

            ResetCellSize();
            SpawnCells(CellCount);

            InitializeGrid(() =>
            {
                if (onFinished != null)
                {
                    onFinished(true);
                }
            });
        }

        public void ResetCellSize()
        {
            // -1 marks the size as unknown, so InitializeGrid measures it from the first laid-out
            // cell.
            CellSize = new Vector2(-1f, -1f);
        }

        /// <summary>
        /// Activates every cell and configures GridLayout to stack Rows cells per vertical line.
        /// All per-cell setup happens inside the layout callback, after positions are assigned.
        /// </summary>
        private void InitializeGrid(Action onFinished)
        {
            for (var i = 0; i < Cells.Count; i++)
            {
                var cell = Cells[i];
                cell.SetActive(true);
            }

            var grid = ScrollPanel.Content.GetOrAddComponent<GridLayout>();
            grid.RowSpacing = MarginH;
            grid.ColSpacing = MarginV;
            grid.RowOrientation = GridLayout.Orientation.Vertical;
            grid.MaxCols = Rows;            

            grid.Layout(() =>
            {
                for (var c = 0; c < Columns; c++)
                {
                    for (var r = 0; r < Rows; r++)
                    {
                        // With RowMajorOrder false, indices run down each column: with Rows 2,
                        // column 1 row 0 is index 2. The bounds check skips the empty trailing
                        // slots of the last column.
                        var index = RowMajorOrder ? c + r * Columns : r + c * Rows;
                        if (index >= 0 && index < Cells.Count)
                        {
                            var cell = Cells[index];
                            cell.SetActive(true);
                            cell.name = string.Format("Cell_i{0}_c{1}_r{2}", index, c, r);

                            // Measured only while both components are still negative, so the first
                            // cell sets the size used for every cell.
                            if (CellSize.x < 0)
                            {
                                if (CellSize.y < 0)
                                {
                                    var size = cell.GetMaxBounds().size;
                                    CellSize = new Vector2(size.x, size.y);
                                }
                            }

                            positionCache[index] = cell.transform.localPosition;
                            // Dictionary.Add throws on a repeated cell; Clear empties the cache
                            // before each build.
                            indexCache.Add(cell, index);

                            var rot = Random.Range(Mathf.Min(RotationMin, 0f), Mathf.Max(0f, RotationMax)); // these mins and maxes are to avoid inverted clamps 
                            cell.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, rot));

                            // Any cell's visibility change requests a refresh pass over the whole
                            // container.
                            cell.GetComponent<Node>().NullChain(node =>
                            {
                                node.OnPostVisilibity = OnCellVisibilityChanged;

                                return node;
                            
                            });
                            OnCellInit(Cells[index], c, r, index);
                        }
                    }
                }

                gameObject.IncSortingOrderRecursively(SortingOrderOffet);

                ComputeExtents(Rows, Columns);
                // Snapshot for ResetOrder, taken before any sort can run.
                CellsInitial.AddRange(Cells);

                SortIndex = 0;
                SortLength = Cells.Count;

                // Only flags a refresh; the culling pass runs in the next OnLateUpdate.
                RefreshCells();
                ScrollSnap.Initialize();

                // IsBuilding is cleared before OnInitFinished runs, so handlers see a finished
                // grid.
                IsBuilding = false;
                if (OnInitFinished != null) OnInitFinished();
                ScrollPanel.enabled = true;
                onFinished();
            });
        }

        /// <summary>
        /// Runs only when the delay has passed, both ends of the sort range lie within Cells, and
        /// no travel is in progress. Otherwise SortPending stays set and the sort is retried on a
        /// later frame. After sorting, each cell moves to the cached position for its new index and
        /// the index cache is rewritten.
        /// </summary>
        private void PerformSortCells()
        {
            if (nextSort < Time.time && 
                    Cells != null && 
                    Cells.InRange(SortIndex) && Cells.InRange(SortIndex + SortLength - 1) &&
                    !Traveler.IsTraveling)
            {
                Cells.Sort(SortIndex, SortLength, sorter);

                for (var a = 0; a < CellCount; a++)
                {
                    indexCache[Cells[a]] = a;
                    Cells[a].transform.localPosition = positionCache[a];
                }

                RefreshCells();

                SortPending = false;
            }
        }

        /// <summary>
        /// Repeated calls while a sort is pending do not push the deadline back; the first call
        /// fixes it SORT_TIMEOUT seconds ahead.
        /// </summary>
        public void SortCells()
        {
            if (!SortPending)
            {
                SortPending = true;
                nextSort = Time.time + SORT_TIMEOUT;               
            }
        }

        /// <summary>
        /// Restores the post-layout order and moves each cell back to its original slot. Does
        /// nothing before a grid has been built.
        /// </summary>
        public void ResetOrder()
        {
            if (this.CellsInitial.Count > 0)
            {
                this.Cells.Clear();
                this.Cells.AddRange(CellsInitial);

                for(var a = 0; a < this.CellCount; a++)
                {
                    this.indexCache[this.Cells[a]] = a;
                    this.Cells[a].transform.localPosition = this.positionCache[a];
                }

                this.RefreshCells();
            }
        }

        /// <summary>
        /// Requests are coalesced: any number of calls in one frame lead to a single pass over all
        /// cells in OnLateUpdate.
        /// </summary>
        public void RefreshCells()
        {
            RefreshVisibilityPending = true;
        }

        private bool IsCellVisible(int idx)
        {
            return idx >= 0 && idx < this.Cells.Count && this.Cells[idx].IsVisible();
        }

        private void OnCellVisibilityChanged(Node node, bool visible)
        {
            RefreshCells();
        }

        public void RefreshVisibility()
        {
            for (var c = 0; c < Cells.Count; c++)
            {
                ComputeCellVisibility(c);
            }
            RefreshVisibilityPending = false;
        }

        /// <summary>
        /// A cell counts as visible while its world x lies within half the screen width plus one
        /// cell width of zero. For example, a half width of 5 and a cell width of 2 make cells
        /// visible for x from -7 to 7.
        /// </summary>
        private void ComputeCellVisibility(GameObject obj)
        {
            if (obj != null && obj.ValidGameObject())
            {
                var isVisible = (Mathf.Abs(obj.transform.position.x) <= (cameraWidthHalf + CellSize.x));
                // When hidden cells are deactivated, cells already in the right state are skipped,
                // so SetActive is not called again.
                if (DeactivateOnHidden && isVisible == obj.IsActive()) return;

                if (DeactivateOnHidden) obj.SetActive(isVisible);
                else
                {
                    var mainPanel = obj.transform.Find("MainPanel");
                    if (mainPanel != null) mainPanel.SetActive(isVisible);
                }
            }
        }

        private void ComputeCellVisibility(int idx)
        {
            if (idx >= 0 && idx < this.Cells.Count)
            {
                this.ComputeCellVisibility(this.Cells[idx]);
            }
        }

        /// <summary>
        /// A pending sort waits until the panel is neither moving nor being dragged, so cells are
        /// not rearranged during scrolling.
        /// </summary>
        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            if (!ScrollPanel.IsMoving && !ScrollPanel.IsDragging && SortPending)
            {
                PerformSortCells();
            }

            if (RefreshVisibilityPending)
            {
                RefreshVisibility();
            }
        }

        protected override void OnActiveChanged(bool bEnable)
        {
            base.OnActiveChanged(bEnable);

            if (bEnable) RefreshCells();
        }

        /// <summary>
        /// Each cell adds half a margin, minus one trailing half margin. With 2 rows of height 100
        /// and MarginV 10, Height is 2*105-5 = 205.
        /// </summary>
        public void ComputeExtents(int numRows, int numCols)
        {
            this.Rows = numRows;
            this.Columns = numCols;

            this.Height = (this.Rows * (this.CellSize.y + this.MarginV * 0.5f)) - this.MarginV * 0.5f;
            this.Width = (this.Columns * (this.CellSize.x + this.MarginH * 0.5f)) - this.MarginH * 0.5f;
        }

        private bool OnContainsPoint(Vector2 point)
        {
            return Cells.Count > 0 && this.GetMaxBounds().Contains2D(point);
        }

        private void OnScrolled(ScrollRegion region, Vector2 scrollPosition)
        {
            RefreshCells();
        }

        /// <summary>
        /// For cell 5 with Rows 2 and Columns 4, the column is 2 and the target position is 2/3,
        /// animated by MoveTo.
        /// </summary>
        public void ScrollTo(int cell)
        {
            if (Rows > 0)
            {
                // Converts a cell index to its column and then to a 0..1 scroll fraction (0 with a
                // single column).
                ScrollPanel.MoveTo(Mathf.FloorToInt(((float)cell) / Rows) / Mathf.Max(1f, Columns - 1f)
                                    , TaldaRio.UI.UITypes.Axis2D.X);
            }
        }

        /// <summary>
        /// Uses the same column-to-fraction mapping as ScrollTo, but stops any drag or animated
        /// move and sets the position at once.
        /// </summary>
        public void SnapTo(int cell)
        {
            if (Rows > 0)
            {
                ScrollPanel.StopDrag(TaldaRio.UI.UITypes.Axis2D.X);
                ScrollPanel.StopMoveTo(TaldaRio.UI.UITypes.Axis2D.X);
                ScrollPanel.SetScrollPosition(Mathf.FloorToInt(((float)cell) / Rows) / Mathf.Max(1f, Columns - 1f), TaldaRio.UI.UITypes.Axis2D.X);
            }
        }

        /// <summary>
        /// Subscribes or unsubscribes OnScrolled together with enabling or disabling the panel.
        /// </summary>
        public void EnableScrollPanel(bool enable)
        {
            if (enable)
            {
                ScrollPanel.OnPositionChanged += new Action<ScrollRegion, Vector2>(this.OnScrolled);
            }
            else
            {
                ScrollPanel.OnPositionChanged -= new Action<ScrollRegion, Vector2>(this.OnScrolled);
            }
            ScrollPanel.enabled = enable;
        }

        /// <summary>
        /// Enables snapping, both automatically and after drags.
        /// </summary>
        public void EnableSnapScroll()
        {
            ScrollSnap.AutoSnap = true;
            ScrollSnap.SnapOnDrag = true;
            ScrollSnap.enabled = true;
        }

        public void MoveRight(int despl = 1, bool anim = true)
        {

        }

        public void MoveLeft(int despl = 1, bool anim = true)
        {

        }
    }
}
