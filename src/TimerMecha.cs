/*
 * Shows a turn countdown as a number plus a bar that shrinks over the turn, with an animated piece
 * placed by the bar. OnStart caches references, records the bar's full x scale and the animated
 * piece's mesh size, then hides the object. StartCountdown later shows it, moves it to the seat's
 * anchor and rotates it. While active, OnUpdate lowers the whole-second label once per second and
 * shrinks the bar every frame. StopCountdown resets the state and hides everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;

public class TimerMecha : Node
{
    /// <summary>
    /// Anchors per table seat, indexed by tablePosition; StartCountdown needs an entry for the
    /// given position.
    /// </summary>
    public List<Transform> TimerPositions;
    private tk2dSprite mecha;
    private tk2dTextMesh timerLabel;
    private Transform timer;
    private Transform animatedMecha;
    private Bounds animatedMechaBounds;
    private float mechaSeconds;
    private float turnDuration;
    private float remainingSeconds;
    private float counterTime;
    private float originalXScale;
    private bool timerActive;

    protected override void OnAwake()
    {
        base.OnAwake();
        CacheReferences();
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Called again because OnStart reads mecha and animatedMecha next; the ?? checks keep
        // references already found.
        CacheReferences();
        originalXScale = mecha.scale.x;
        animatedMechaBounds = animatedMecha.gameObject.GetComponent<MeshFilter>().sharedMesh.bounds;
        MoveAnimatedMechaToMechaTip();
        // Stays hidden until StartCountdown shows it.
        gameObject.SetActive(false);
        GameController.RegisterUpdateCallback(this, false);
    }

    private void CacheReferences()
    {
        // Each lookup runs only while its field is null, so repeated calls keep the first
        // references found.
        timer = timer ?? GetTransform("TimerMecha");

        mecha = mecha ?? GetChildSprite("Mecha");
        animatedMecha = animatedMecha ?? GetChildTransform("AnimatedMecha");

        timerLabel = timerLabel ?? GetChildLabel("TimerLabel");
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (!timerActive)
            return;

        // Once the label reaches zero, neither the label nor mechaSeconds changes any more.
        if (remainingSeconds <= 0f)
            return;

        // counterTime accumulates frame time toward the next whole second, while mechaSeconds
        // drives the bar width.
        counterTime += Time.deltaTime;
        mechaSeconds -= Time.deltaTime;

        // At most one tick happens per frame, and the leftover fraction carries over. Example:
        // counterTime 1.02 becomes 0.02 and the label goes from 10 to 9.
        if (counterTime >= 1f)
            UpdateLabelTimer();

        UpdateMecha();
    }

    public void UpdateLabelTimer()
    {
        // Subtracting 1 instead of zeroing keeps the time that passed beyond the second.
        counterTime--;
        --remainingSeconds;
        timerLabel.text = remainingSeconds.ToString();
    }

    public void UpdateMecha()
    {
        // Once the count reaches 0, hides the bar and the animated piece.
        if (remainingSeconds < 1f)
        {
            mecha.gameObject.SetActive(false);
            animatedMecha.gameObject.SetActive(false);
            return;
        }

        // The bar width is the remaining fraction of the turn times the full scale. Example: 15 of
        // 30 seconds left with a scale of 2 gives x = 1.
        mecha.scale = new Vector3
        {
            x = mechaSeconds * originalXScale / turnDuration,
            y = 1f,
            z = 1f
        };
        MoveAnimatedMechaToMechaTip();
    }

    public virtual void StartCountdown(float turnDuration, int tablePosition)
    {
        this.turnDuration = turnDuration;
        mechaSeconds = this.turnDuration;
        // Convert.ToInt32 rounds to the nearest integer, with halves going to even, so 29.6 gives
        // 30; the bar still uses the exact duration.
        remainingSeconds = Convert.ToInt32(turnDuration);
        counterTime = 0f;
        timerActive = true;
        timerLabel.text = remainingSeconds.ToString();
        gameObject.SetActive(true);
        mecha.gameObject.SetActive(true);
        animatedMecha.gameObject.SetActive(true);
        PrepareTransform(tablePosition);
    }

    public virtual void StopCountdown()
    {
        CacheReferences();
        // Resets the count to 30 while hidden; StartCountdown overwrites it.
        remainingSeconds = 30f;
        counterTime = 0f;
        timerActive = false;
        mecha.scale = new Vector3
        {
            x = originalXScale,
            y = 1f,
            z = 1f
        };
        mecha.gameObject.SetActive(false);
        animatedMecha.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    private void MoveAnimatedMechaToMechaTip()
    {
        // Places the animated piece at the bar mesh's full width minus 40% of its own width.
        // Example: a bar 10 wide and a piece 2 wide give x = 9.2.
        Bounds meshBounds = mecha.gameObject.GetComponent<MeshFilter>().sharedMesh.bounds;
        animatedMecha.localPosition = new Vector2
        {
            x = meshBounds.size.x - animatedMechaBounds.size.x * 0.4f,
            y = 0f
        };

    }

    private void PrepareTransform(int tablePosition)
    {
        // Reparents the timer under the seat's anchor and centres it there, using its current
        // world z as the local z.
        timer.parent = TimerPositions[tablePosition];
        timer.localPosition = new Vector3
        {
            x = 0f,
            y = 0f,
            z = timer.position.z
        };
        Rotate(GetTimerRotation(tablePosition), GetTimerLabelOffset(tablePosition));
    }

    /// <summary>
    /// Seats 0 to 3 each get a fixed orientation, and any other value gets seat 0's orientation.
    /// </summary>
    private static Quaternion GetTimerRotation(int tablePosition)
    {
        switch (tablePosition)
        {
            case 0:
                return Quaternion.Euler(0f, 0f, 0f);
            case 1:
                return Quaternion.Euler(0f, 180f, 270f);
            case 2:
                return Quaternion.Euler(0f, 180f, 180f);
            case 3:
                return Quaternion.Euler(-180f, -180f, 90f);
            default:
                return Quaternion.Euler(0f, 0f, 0f);
        }
    }

    /// <summary>
    /// Label offset per seat; seats 1 and 3 share one, and unknown seats get no offset.
    /// </summary>
    private static Vector3 GetTimerLabelOffset(int tablePosition)
    {
        switch (tablePosition)
        {
            case 0:
                return new Vector3(0f, -3f, 0f);
            case 1:
                return new Vector3(3f, 0.5f, 0f);
            case 2:
                return new Vector3(0f, 3f, 0f);
            case 3:
                return new Vector3(3f, 0.5f, 0f);
            default:
                return new Vector3(0f, 0f, 0f);
        }
    }

    private void Rotate(Quaternion rotation, Vector3 labelOffset)
    {
        timer.rotation = rotation;
        // Resets the label's world rotation after the timer turns, so the number stays upright at
        // every seat.
        timerLabel.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        timerLabel.transform.localPosition = labelOffset;
    }
}
