/*
 * Moves a Content transform inside a View by touch drags or by timed moves, and expresses its
 * place as a 0..1 position on each scrolled axis. The ScrollPosition getter and PositionFor both
 * measure from Content's local position captured in OnAwake, so over Span they convert back and
 * forth. A drag adds the touch delta in Content's parent space and, unless Limit is Unrestricted,
 * clamps back into 0..1. MoveTo hands a NodeActionMoveTo to the action runner. OnPositionChanged
 * follows each change, OnDrag each drag step while touching, and OnEndDrag the end of a touch that
 * was active.
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.UI
{
    /// <summary>
    /// Drag-scrolled region: the "Content" child moves inside the "View" child along the axes of
    /// Mode. ScrollPosition is the distance moved from the start over the scrollable span (content
    /// size minus view size) on each axis.
    /// </summary>
    public class ScrollRegion : UIWidget
    {
        [Header("ScrollRegion")]
        public ScrollDirection Mode = ScrollDirection.Vertical;
        public ScrollLimitType Limit = ScrollLimitType.Clamped;
        public float MoveTime = 0.3f;

        public Transform Content;
        public Transform View;

        public Action<ScrollRegion, Vector2> OnPositionChanged;
        public Action<ScrollRegion, Vector2> OnDrag;
        public Action<ScrollRegion, Vector2> OnEndDrag;

        /// <summary>
        /// The scroll modes under the name the lists use.
        /// </summary>
        protected static class Scroll
        {
            public const ScrollDirection Vertical = ScrollDirection.Vertical;
        }

        /// <summary>
        /// Content's local position at OnAwake, the zero point of every scroll position. It is
        /// never updated afterwards, so later moves of Content read as scrolling.
        /// </summary>
        Vector3 contentStart;
        /// <summary>
        /// The drag reference point, also passed to OnPositionChanged.
        /// </summary>
        Vector2 lastTouch;

        public AnchorTransform ContentRect
        {
            get { return Content.GetOrAddComponent<AnchorTransform>(); }
        }

        public Bounds ViewBounds
        {
            get { return View.GetMaxBounds(); }
        }

        Vector2 Span
        {
            get
            {
                // Scrollable distance on each axis. Content smaller than the view gives a negative
                // difference, which is clamped to 0 so that axis cannot scroll.
                Vector3 span = Content.GetMaxBounds().size - ViewBounds.size;
                return new Vector2(Mathf.Max(span.x, 0f), Mathf.Max(span.y, 0f));
            }
        }

        public Vector2 ScrollPosition
        {
            get
            {
                Vector2 span = Span;
                // With Span.y 200 and Content 50 units lower on y than its start, moved.y is 50
                // and the vertical position is 50/200 = 0.25. A zero span gives 0 instead of
                // dividing by zero.
                Vector3 moved = contentStart - Content.localPosition;
                return ClearAxis(new Vector2(span.x > 0 ? moved.x / span.x : 0f, span.y > 0 ? moved.y / span.y : 0f));
            }
            set
            {
                // Limit is not applied here, so values outside 0..1 place the content beyond the
                // ends of the span.
                Content.localPosition = PositionFor(value);
                NotifyPositionChanged();
            }
        }

        public float ScrollPositionVertical
        {
            set { SetScrollPosition(value, Axis2D.Y); }
        }

        public Bounds ContentBounds
        {
            get { return Content.GetMaxBounds(); }
        }

        public bool IsDragging { get; private set; }

        /// <summary>
        /// True while a MoveTo runs.
        /// </summary>
        public bool IsMoving
        {
            get { return HasRunningActions(); }
        }

        public void SetScrollPosition(float value, Axis2D axis)
        {
            Vector2 position = ScrollPosition;
            ScrollPosition = axis == Axis2D.X ? new Vector2(value, position.y) : new Vector2(position.x, value);
        }

        /// <summary>
        /// Drags and moves run on both axes together, so stopping one axis stops both.
        /// </summary>
        public void StopDrag(Axis2D axis)
        {
            IsDragging = false;
            UnTouch();
        }

        public void StopMoveTo(Axis2D axis)
        {
            StopAllActions();
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            Content = Content ?? GetChildTransform("Content");
            View = View ?? GetChildTransform("View");
            contentStart = Content.localPosition;
            // Drags inside the view are what scroll it.
            MoveEventInside = true;
            // Lists built on the region (ScrollList) refresh in the late update.
            GameController.RegisterUpdateCallback(this, true);
        }

        /// <summary>
        /// Zeroes the components of the axes this region does not scroll.
        /// </summary>
        public Vector3 ClearAxis(Vector3 v)
        {
            switch (Mode)
            {
                case ScrollDirection.Horizontal:
                    return new Vector3(v.x, 0, 0);
                case ScrollDirection.Vertical:
                    return new Vector3(0, v.y, 0);
                default:
                    return new Vector3(v.x, v.y, 0);
            }
        }

        /// <summary>
        /// Moves the content to a scroll position over MoveTime.
        /// </summary>
        public void MoveTo(float value, Axis2D axis)
        {
            MoveTo(axis == Axis2D.X ? new Vector2(value, ScrollPosition.y) : new Vector2(ScrollPosition.x, value));
        }

        public void MoveTo(Vector2 scrollPosition)
        {
            StopAllActions();
            Vector3 target = PositionFor(scrollPosition);
            // When RunAction returns false, the position is set at once through ScrollPosition,
            // which also notifies listeners.
            if (!RunAction(NodeActionMoveTo.Create(MoveTime, target).OnUpdate(a => NotifyPositionChanged()), Content))
            {
                ScrollPosition = scrollPosition;
            }
        }

        Vector3 PositionFor(Vector2 scrollPosition)
        {
            Vector2 span = Span;
            // Example: in Vertical mode with Span (0, 200), position (0.3, 0.25) gives offset (0,
            // 50, 0), because ClearAxis zeroes x. The content then goes to contentStart minus that
            // offset.
            Vector3 offset = ClearAxis(new Vector3(scrollPosition.x * span.x, scrollPosition.y * span.y, 0));
            return contentStart - offset;
        }

        protected virtual void NotifyPositionChanged()
        {
            if (OnPositionChanged != null)
            {
                OnPositionChanged(this, lastTouch);
            }
        }

        public override bool ContainsPoint(Vector2 point)
        {
            return ViewBounds.Contains2D(point);
        }

        public override void OnTouchBegan(InputData input)
        {
            base.OnTouchBegan(input);
            // A new touch stops any MoveTo in progress, so the drag takes over from the animation.
            StopAllActions();
            lastTouch = input.TouchPos;
        }

        public override void OnTouchMoved(InputData input)
        {
            base.OnTouchMoved(input);
            if (!IsTouching)
            {
                return;
            }
            IsDragging = true;
            Transform space = Content.parent;
            // Both points are converted into Content's parent space, the space localPosition is
            // in, so the delta follows the finger whatever the parent's scale.
            Vector3 delta = space.InverseTransformPoint(input.TouchPos) - space.InverseTransformPoint(lastTouch);
            lastTouch = input.TouchPos;
            Content.localPosition += ClearAxis(delta);
            if (Limit != ScrollLimitType.Unrestricted)
            {
                Vector2 position = ScrollPosition;
                // Clamps by converting to a scroll position, limiting each axis to 0..1, and
                // converting back. Only Unrestricted lets the content leave the span.
                Content.localPosition = PositionFor(new Vector2(Mathf.Clamp01(position.x), Mathf.Clamp01(position.y)));
            }
            NotifyPositionChanged();
            if (OnDrag != null)
            {
                OnDrag(this, lastTouch);
            }
        }

        public override void OnTouchEnded(InputData input)
        {
            // Captured before base.OnTouchEnded runs, so OnEndDrag fires only for a touch that was
            // in progress.
            bool wasTouching = IsTouching;
            IsDragging = false;
            base.OnTouchEnded(input);
            if (wasTouching && OnEndDrag != null)
            {
                OnEndDrag(this, input.TouchPos);
            }
        }
    }
}
