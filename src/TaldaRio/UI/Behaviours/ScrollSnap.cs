/*
 * Snaps a ScrollRegion to scroll positions computed for each child of its content, treating each
 * child as a screen. Start hooks the region's drag and position events and Initialize computes the
 * positions and jumps to StartingScreen. During a drag, OnDrag records the start and begins a
 * frame count advanced by HandleUpdate; OnEndDrag uses the distance and frame count to pick a
 * swipe to the next or previous screen or a snap to the nearest. OnPositionChanged reports the
 * nearest screen and a fractional index through OnScreenChanged, and an optional Tabs list is
 * notified through OnTabChanged.
 */
using TaldaRio.Extensions;
using System;
using System.Collections.Generic;
using static TaldaRio.UI.UITypes;
using UnityEngine;
using UnityEngine.Events;

namespace TaldaRio.UI.Behaviours
{

    /// <summary>
    /// Class for snapping scroll views to different locations
    /// </summary>
    [RequireComponent(typeof(ScrollRegion))]
    [AddComponentMenu("Talsavik/UI/Scroll Snap")]
    public class ScrollSnap : MonoBehaviour, IUpdateHandler
    {
        /// <summary>
        /// Raised from UpdatePagination with a screen index and a fractional index, both worked out
        /// there.
        /// </summary>
        public Action<ScrollSnap, int, float> OnScreenChanged;

        private AnchorTransform content;

        /// <summary>
        /// The starting screen when initializing the scroller
        /// </summary>
        [Header("ScrollSnap")]
        public int StartingScreen = 0;

        /// <summary>
        /// Pixels that should be swiped in the first 30 frames to swipe to the next/previous screen
        /// </summary>
        [Tooltip("Pixels that should be swiped in the first 30 frames to swipe to the next/previous screen")]
        public int SwipeThreshold = 100;
        /// <summary>
        /// While true, HandleUpdate counts frames into swipeCounter; OnDrag sets it and OnEndDrag
        /// clears it outside Free mode.
        /// </summary>
        private bool swipeTimer;
        private int swipeCounter;
        private const int SWIPE_FRAME_THRESHOL = 30;

        /// <summary>
        /// When moving and not swiping we will snap the view to the current screen
        /// </summary>
        [Tooltip("When moving and not swiping we will snap the view to the current screen")]
        public bool AutoSnap = true;

        /// <summary>
        /// When dragging should we snap between screens?
        /// </summary>
        [Tooltip("When dragging should we snap between screens?")]
        public bool SnapOnDrag = true;

        /// <summary>
        /// One scroll position per content child, in the same order as Children; null until
        /// UpdatePositions runs.
        /// </summary>
        private List<Vector2> positions;

        private Vector2 startPosition = new Vector2();
        /// <summary>
        /// Content bounds size at the last UpdatePositions, compared by MoveTo when
        /// RefreshPositionsOnMove is set.
        /// </summary>
        private Vector3 maxBoundsSize = Vector2.zero;

        private ScrollRegion scrolRegion;
        /// <summary>
        /// Set only by MoveTo, to the clamped target screen; CurrentScreenCached returns this
        /// value.
        /// </summary>
        private int currentScreen;

        public delegate void OnTabChangedDelegate(GameObject newTab, List<GameObject> tabs);
        public OnTabChangedDelegate OnTabChanged;
        public List<GameObject> Tabs;

        [SerializeField]
        private bool RefreshPositionsOnMove;

        private int Screens
        {
            get
            {
                // Number of direct children of the content; 0 until Start has fetched content.
                if (content != null)
                {
                    return content.ChildCount;
                }
                return 0;
            }
        }
        public List<Transform> Children { get; private set; }
        public bool IsDragging { get; private set; }
        public int CurrentScreen
        {
            get
            {
                // Picks the positions entry nearest the region's live ScrollPosition by
                // straight-line distance; the strict comparison keeps the lower index on ties, and
                // an empty list gives 0.
                int result = 0;
                float shortestDistance = float.PositiveInfinity;

                var screenPoint = scrolRegion.ScrollPosition;
                for (int i = 0; i < positions.Count; i++)
                {
                    float distance = Vector2.Distance(screenPoint, positions[i]);
                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        result = i;
                    }
                }

                return result;
            }
        }
        public Transform CurrentScreenTransform
        {
            get
            {
                int currentScreen = CurrentScreen;
                // Null when the nearest index has no matching child.
                if (!Children.InRange(currentScreen)) return null;
                return Children[currentScreen];
            }
        }

        /// <summary>
        /// Current Screen cached every tick. Use this one to get current screen inside tick events (OnDrag, OnPositionChanged, etc)
        /// </summary>
        public int CurrentScreenCached => currentScreen;


        private void Awake()
        {
            GameController.RegisterUpdateCallback(this);
        }

        // Use this for initialization
        void Start()
        {
            scrolRegion = gameObject.GetComponent<ScrollRegion>();

            scrolRegion.OnDrag -= OnDrag;
            scrolRegion.OnEndDrag -= OnEndDrag;
            scrolRegion.OnPositionChanged -= OnPositionChanged;

            scrolRegion.OnDrag += OnDrag;
            scrolRegion.OnEndDrag += OnEndDrag;
            scrolRegion.OnPositionChanged += OnPositionChanged;

            // Content must be set before Initialize, because Screens and UpdatePositions read it.
            content = scrolRegion.ContentRect;

            Initialize();
        }

        /// <summary>
        /// Force a reload of the scroller. Good if items are being added/removed on the fly.
        /// </summary>
        public void Reload()
        {
            // Start removes the region event handlers before adding them, so each Reload keeps a
            // single handler for OnDrag, OnEndDrag and OnPositionChanged.
            Start();
        }

        /// <summary>
        /// Set up everything. Starter method.
        /// </summary>
        public void Initialize()
        {
            // With no children nothing is computed, so positions and Children keep their previous
            // contents.
            if (Screens > 0)
            {
                UpdatePositions();

                //If the user has mentioned a starting screen, then go to that starting location
                MoveTo(StartingScreen, false);

                // Tabs is notified here only when it has an entry for every child.
                if(OnTabChanged != null && Tabs != null && Tabs.Count >= Children.Count)
                {
                    OnTabChanged(Tabs[StartingScreen], Tabs);
                }
            }
        }

        void UpdatePositions()
        {
            // Both lists are rebuilt from scratch, so an index kept from before may now refer to a
            // different child.
            positions = new List<Vector2>(Screens);
            Children = new List<Transform>(Screens);
            maxBoundsSize = content.GetMaxBounds().size;

            if (Screens > 0)
            {
                Vector3 endMinusViewsize = maxBoundsSize - scrolRegion.ViewBounds.size;
                for (int i = 0; i < Screens; i++)
                {
                    Children.Add(content.transform.GetChild(i));
                    Vector3 distance = (i != 0 ? (Children[i].transform.position - Children[i - 1].transform.position) : Vector3.zero);

                    // Each position is the previous one plus the world offset between neighbouring
                    // children, divided per axis by how far the content extends past the view. For
                    // x: children 400 apart, content 1200 wide and view 400 wide give 800 of
                    // scroll range and positions 0, 0.5, 1.0. The first child always maps to zero,
                    // and each value is passed through the region's ClearAxis.
                    Vector3 size = i != 0 ? new Vector3(distance.x / endMinusViewsize.x, distance.y / endMinusViewsize.y) : Vector3.zero;

                    positions.Add(scrolRegion.ClearAxis(i != 0 ? (new Vector2(positions[i - 1].x + size.x, positions[i - 1].y + size.y)) : Vector2.zero));
                }
            }
        }

        private void OnDestroy()
        {
            GameController.UnregisterUpdateCallback(this);
        }

        public void HandleUpdate()
        {
            if(swipeTimer)
            {
                // One count per update call, so SWIPE_FRAME_THRESHOL is measured in frames, not
                // seconds.
                swipeCounter++;
            }
        }

        public void HandleLateUpdate() { }
        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return isActiveAndEnabled;
        }


        /// <summary>
        /// Go to the next screen
        /// </summary>
        public void NextScreen()
        {
            // Steps from the screen nearest the live position, not from currentScreen; MoveTo
            // clamps at the ends.
            MoveTo(CurrentScreen + 1);
        }

        /// <summary>
        /// Go to the previous screen
        /// </summary>
        public void PrevScreen()
        {
            MoveTo(CurrentScreen - 1);
        }

        public void UpScreen()
        {
            throw new System.NotImplementedException("I guess UpScreen needs some love!");
        }

        public void LeftScreen(int despl = 1, bool anim = true)
        {
            // Moves despl screens back from the nearest one, clamped in MoveTo; with anim false it
            // jumps without animating.
            MoveTo(CurrentScreen - despl, anim);
        }

        public void DownScreen()
        {
            throw new System.NotImplementedException("I guess DownScreen needs some love!");
        }

        public void RightScreen(int despl = 1, bool anim = true)
        {
            MoveTo(CurrentScreen + despl, anim);
        }

        public void MoveTo(int screen, bool anim = true)
        {
            // Positions are rebuilt only when the content's bounds size differs from the size
            // recorded at the last rebuild.
            if(RefreshPositionsOnMove)
            {
                Bounds bound = content.GetMaxBounds();
                if(maxBoundsSize != content.GetMaxBounds().size)
                {
                    UpdatePositions();
                }
            }

            if (Tabs != null && OnTabChanged != null)
            {
                // Tabs receives the requested index clamped to the tab list, before the screen
                // itself is clamped to the children.
                OnTabChanged(Tabs[Mathf.Clamp(screen, 0, Tabs.Count - 1)], Tabs);
            }

            // Out-of-range targets stop at the ends: with 3 screens, MoveTo(5) goes to 2 and
            // MoveTo(-1) goes to 0. With no screens the clamp yields -1, the check below fails,
            // and nothing moves.
            if (screen < 0)
            {
                screen = 0;
            }
            else if (screen >= Screens)
            {
                screen = Screens - 1;
            }

            if (screen >= 0 && screen < Screens)
            {
                currentScreen = screen;

                // Animated moves hand the target to the region's MoveTo; otherwise ScrollPosition
                // is set at once.
                if (anim)
                {
                    scrolRegion.MoveTo(positions[currentScreen]);
                }
                else
                {
                    scrolRegion.ScrollPosition = positions[currentScreen];
                }
            }
        }

        private void UpdatePagination(int currentScreen)
        {
            // Measures how far the scroll sits from the given screen along the active axis (Free
            // averages x and y) and turns it into a fractional index clamped to 0..Screens-1. E.g.
            // horizontal, screen 1 at 0.5 and scroll at 0.6: distance is -0.1, so the index is
            // 1.1.
            if (positions.InRange(currentScreen))
            {
                float distance = 0;
                Vector2 tempDistance = scrolRegion.ClearAxis(positions[currentScreen] - scrolRegion.ScrollPosition); //get vector distance for current screen

                switch (scrolRegion.Mode)
                {
                    case ScrollDirection.Horizontal:
                        distance = tempDistance.x;
                        break;
                    case ScrollDirection.Vertical:
                        distance = tempDistance.y;
                        break;
                    case ScrollDirection.Free:
                        distance = (tempDistance.x + tempDistance.y) * 0.5f;
                        break;
                }

                float currentLerpIndex = Mathf.Clamp((float)currentScreen - distance, 0, Screens - 1);

                if (OnScreenChanged != null)
                {
                    OnScreenChanged(this, currentScreen, currentLerpIndex);
                }
            }
        }
        #region Drag Zone

        public void OnPositionChanged(ScrollRegion region, Vector2 touchPos)
        {
            // The screen passed is the one nearest the scroll position at this moment.
            UpdatePagination(CurrentScreen);
        }

        public void OnDrag(ScrollRegion region, Vector2 touchPos)
        {
            // Only the first drag event of a gesture records the start and restarts the frame
            // count; later events are ignored until OnEndDrag clears IsDragging.
            if (!IsDragging)
            {
                startPosition = content.LocalPosition;
                swipeCounter = 0;
                swipeTimer = true;
                IsDragging = true;
            }
        }

        public void OnEndDrag(ScrollRegion region, Vector2 touchPos)
        {
            if (IsDragging && SnapOnDrag)
            {
                IsDragging = false;
                // Free mode gets no swipe or snap handling.
                if (scrolRegion.Mode != ScrollDirection.Free)
                {
                    swipeTimer = false;
                    Vector2 distance = scrolRegion.ClearAxis(startPosition - content.LocalPosition);

                    // The frame window is 30 when SwipeThreshold is positive and 15 otherwise.
                    float swipeThreshold = SwipeThreshold > 0 ? SWIPE_FRAME_THRESHOL : SWIPE_FRAME_THRESHOL / 2;
                    // A swipe needs both speed and distance: the drag must end within the frame
                    // window, and the content must have moved more than SwipeThreshold local
                    // units. E.g. SwipeThreshold 100 with the content moved 150 to the left over
                    // 20 frames gives distance.x 150 and 20 <= 30, so NextScreen runs.
                    if (swipeCounter <= swipeThreshold && distance.magnitude > SwipeThreshold)
                    {
                        // Content moved left or up counts as forward; any other direction goes
                        // back.
                        if (distance.x > 0 || distance.y < 0)
                        {
                            NextScreen();
                        }
                        else
                        {
                            PrevScreen();
                        }
                    }
                    else
                    {
                        if (AutoSnap)
                        {
                            // A slow or short drag settles on whichever screen is nearest.
                            MoveTo(CurrentScreen);
                        }
                    }
                }
            }
        }

        #endregion Drag Zone
    }
}
