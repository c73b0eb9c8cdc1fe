/*
 * Tracks a 2D scroll offset driven by touch drags and keeps it moving with decaying inertia after
 * the finger lifts. OnTouchMoved turns finger travel into displacement through HandleMovement once
 * CanStartMovement passes. UpdateScroll adds that displacement to scrollPosition, clamps it and
 * derives dragSpeed from it. While no drag is active, OnUpdate keeps applying dragSpeed through
 * HandleDrag and, with limits on, pulls the position back inside ScrollLimitsX/Y. displacement,
 * dragSpeed and scrollPosition are shared by all these paths; no transform is moved here, and
 * listeners read ScrollPosition through OnScrolled.
 */
using TaldaRio;
using static TaldaRio.UI.UITypes;
using System;
using UnityEngine;

/// <summary>
/// Basic scroll. Does not work well with touch scroll behaviours. It is ideal for little movements. (Tap to move)
/// </summary>
public class ScrollZone : Widget
{
    public Action<ScrollZone> OnScrolled;
    /// <summary>
    /// Each of these delegates, when set, replaces the default logic of the matching virtual method
    /// rather than adding to it.
    /// </summary>
    public Func<Vector2, bool> OnContainsPoint;
    public Func<Vector2, Vector2> OnHandleMovemenet;
    public Func<Vector2, Vector2> OnHandleDrag;
    public Func<Vector2, bool> OnCanStartMovemenet;

    /// <summary>
    /// Stop scrolling if the finger gets out of bounds
    /// </summary>
    [Tooltip("Stop scrolling if the finger gets out of bounds")]
    public bool StopIfOutOfBounds;

    /// <summary>
    /// Movement applied by the latest UpdateScroll after limit clipping; IsMoving and OnTouchEnded
    /// both read it.
    /// </summary>
    private Vector2 displacement;
    private Vector2 scrollPosition;
    /// <summary>
    /// Units per second; UpdateScroll sets it to displacement / Time.deltaTime, and OnUpdate keeps
    /// applying it after release as inertia.
    /// </summary>
    private Vector2 dragSpeed;

    [Header("ScrollZone: Limits")]
    public bool ShouldLimitScroll;
    public Vector2 ScrollLimitsX;
    public Vector2 ScrollLimitsY;
    /// <summary>
    /// How far past ScrollLimitsX/Y the position may go before UpdateScroll hard-clamps it; the
    /// overshoot is then pulled back with ScrollLimitsSpringForce.
    /// </summary>
    public Vector2 ScrollLimitsSpringDistance;
    public float ScrollLimitsSpringForce;
    public float ScrollMovementMinimum;

    [Header("ScrollZone: Movement")]
    public float DragSlowdown = 0.5f;
    public float MovementMultiplier = 1.0f;
    private const float SCROLL_PX_PER_SECOND_THRESHOLD = 30;
    private const float SCROLL_PX_PER_SECOND_THRESHOLD_SQRT = SCROLL_PX_PER_SECOND_THRESHOLD * SCROLL_PX_PER_SECOND_THRESHOLD;

    /// <summary>
    /// Reference point for the next movement; it only advances when a move is applied, so small
    /// moves below the start threshold add up until they pass it.
    /// </summary>
    private InputData lastTouchPosition;

    public Vector2 Displacement { get { return displacement; } }
    public Vector2 ScrollPosition { get { return scrollPosition; }set { scrollPosition = value;} }
    public Vector2 DragSpeed { get { return dragSpeed; } }
    public bool IsDragging { get; private set; }
    public bool IsMoving
    {
        get
        {
            return displacement.sqrMagnitude > ScrollMovementMinimum;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        GameController.RegisterUpdateCallback(this);
    }

    protected override void OnStart()
    {
        base.OnStart();

        // Overrides any inspector value, so IsMoving is true for any nonzero displacement.
        ScrollMovementMinimum = 0;
        AlwaysCaptureInput = true;

    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (!IsDragging)
        {
            // Outside the limits, a spring speed proportional to the overshoot replaces any
            // inertia. E.g. ScrollLimitsX (0, 100), x = -10 and force 5 give dragSpeed (50, 0),
            // which HandleDrag then cuts to 25 with DragSlowdown 0.5.
            if (ShouldLimitScroll)
            {
                Vector2 springDistance = Vector2.zero;
                if (scrollPosition.x < ScrollLimitsX.x)
                {
                    springDistance.x = ScrollLimitsX.x - scrollPosition.x;
                }

                if (scrollPosition.x > ScrollLimitsX.y)
                {
                    springDistance.x = ScrollLimitsX.y - scrollPosition.x;
                }

                if (scrollPosition.y < ScrollLimitsY.x)
                {
                    springDistance.y = ScrollLimitsY.x - scrollPosition.y;
                }

                if (scrollPosition.y > ScrollLimitsY.y)
                {
                    springDistance.y = ScrollLimitsY.y - scrollPosition.y;
                }

                if (springDistance.sqrMagnitude > 0.5f)
                {
                    dragSpeed = ScrollLimitsSpringForce * springDistance;
                }
            }

            // UpdateScroll stores the clipped result back into dragSpeed, so HandleDrag's decay
            // compounds frame after frame.
            if (dragSpeed.sqrMagnitude > 0.5f)
            {
                dragSpeed = HandleDrag(dragSpeed);
                displacement = dragSpeed * Time.deltaTime;
                UpdateScroll();
            }
            else
            {
                // Once the speed has died out, any remaining overshoot is closed in one step so
                // the position lands exactly on the limit; speed and displacement are then
                // cleared.
                if (ShouldLimitScroll)
                {
                    if (scrollPosition.x < ScrollLimitsX.x)
                    {
                        displacement.x = ScrollLimitsX.x - scrollPosition.x;
                    }

                    if (scrollPosition.x > ScrollLimitsX.y)
                    {
                        displacement.x = ScrollLimitsX.y - scrollPosition.x;
                    }

                    if (scrollPosition.y < ScrollLimitsY.x)
                    {
                        displacement.y = ScrollLimitsY.x - scrollPosition.y;
                    }

                    if (scrollPosition.y > ScrollLimitsY.y)
                    {
                        displacement.y = ScrollLimitsY.y - scrollPosition.y;
                    }
                }

                if (displacement.sqrMagnitude > 0)
                {
                    UpdateScroll();
                }
                dragSpeed = Vector2.zero;
                displacement = Vector2.zero;
            }
        }
    }

    public override bool ContainsPoint(Vector2 point)
    {
        // With no delegate every point counts as inside, so StopIfOutOfBounds never ends a touch.
        if (OnContainsPoint == null) return true;
        return OnContainsPoint(point);
    }

    protected virtual Vector2 HandleMovement(Vector2 movement)
    {
        if (OnHandleMovemenet != null) return OnHandleMovemenet(movement);
        return movement * MovementMultiplier;
    }

    protected virtual Vector2 HandleDrag(Vector2 drag)
    {
        if (OnHandleDrag != null) return OnHandleDrag(drag);
        // Caps the speed at 1800 (30 * 60) units per second, then scales it by 1 - DragSlowdown;
        // the 0.99 cap keeps at least 1% of the speed each frame.
        return ((1 - Mathf.Clamp(DragSlowdown, 0, 0.99f)) * Vector2.ClampMagnitude(drag, 30 * 60));
    }

    protected virtual bool CanStartMovement(Vector2 movement)
    {
        if (OnCanStartMovemenet != null) return OnCanStartMovemenet(movement);
        // The threshold is 30 units per second of finger travel, taken per frame: at 60 fps
        // (deltaTime about 0.0167), a move longer than 0.5 units starts a drag.
        return (movement.magnitude > SCROLL_PX_PER_SECOND_THRESHOLD * Time.deltaTime);
    }

    public override void OnTouchBegan(InputData input)
    {
        base.OnTouchBegan(input);
        MoveEventInside = true;
        lastTouchPosition = input;
    }

    public override void OnTouchMoved(InputData input)
    {
        base.OnTouchMoved(input);
        if (StopIfOutOfBounds && !ContainsPoint(input.TouchPos))
        {
            // Ends the drag as if the finger lifted at the last applied position, so
            // OnTouchEnded's rules decide whether any inertia remains.
            OnTouchEnded(lastTouchPosition);
            return;
        }
        Vector2 movement = (input.TouchPos - lastTouchPosition.TouchPos);
        // Once a drag has started, the threshold is no longer checked, so slow moves keep
        // scrolling until the touch ends.
        if (IsDragging || CanStartMovement(movement))
        {
            IsDragging = true;
            displacement = HandleMovement(movement);
            if (IsMoving)
            {
                UpdateScroll();
                lastTouchPosition = input; 
            }
            else
            {
                displacement = Vector2.zero;
            }
        }
    }

    private void UpdateScroll()
    {
        scrollPosition +=displacement;

        // The hard stop is the limit widened by the spring distance, and displacement is cut by
        // the clipped amount so it matches the real move. E.g. lower X limit 0, spring 20, x = -15
        // and displacement -10: x would reach -25, so displacement.x becomes -5 and x is set to
        // -20.
        if (ShouldLimitScroll)
        {
            float limuit = ScrollLimitsX.x - ScrollLimitsSpringDistance.x;
            if (scrollPosition.x < limuit)
            {
                displacement.x += limuit - scrollPosition.x;
                scrollPosition.x = limuit;
            }

            limuit = ScrollLimitsX.y + ScrollLimitsSpringDistance.x;
            if (scrollPosition.x > limuit)
            {
                displacement.x += limuit - scrollPosition.x;
                scrollPosition.x = limuit;
            }

            limuit = ScrollLimitsY.x - ScrollLimitsSpringDistance.y;
            if (scrollPosition.y < limuit)
            {
                displacement.y += limuit - scrollPosition.y;
                scrollPosition.y = limuit;
            }

            limuit = ScrollLimitsY.y + ScrollLimitsSpringDistance.y;
            if (scrollPosition.y > limuit)
            {
                displacement.y += limuit - scrollPosition.y;
                scrollPosition.y = limuit;
            }
        }

        dragSpeed = displacement / Time.deltaTime;

        if (OnScrolled != null && displacement.sqrMagnitude > 0)
        {
            // Buttons under this object get UnTouch before listeners hear of the scroll; this only
            // runs when OnScrolled has a listener and the position changed.
            Button[] buttons = this.GetComponentsInChildren<Button>();
            foreach(Button button in buttons)
            {
                button.UnTouch();
            }

            OnScrolled(this);
        }
    }

    public void ForceDisplacemet(Vector2 forcedDisp)
    {
        // Applies a one-off offset through the same clipping and OnScrolled path, then clears
        // displacement and speed so OnUpdate adds no inertia from it.
        displacement=forcedDisp;
        UpdateScroll();
        displacement= Vector2.zero;
        dragSpeed = Vector2.zero;
    }

    public override void OnTouchEnded(InputData input)
    {
        base.OnTouchEnded(input);
        MoveEventInside = false;
        IsDragging = false;
        // A slow final move drops the speed; a fast one leaves dragSpeed for OnUpdate to carry on
        // as a fling.
        if (!CanStartMovement(displacement))
        {
            dragSpeed = Vector2.zero;
        }
    }
}
