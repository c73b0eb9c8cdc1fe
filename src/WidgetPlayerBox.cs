/*
 * Base player box for a game table that holds one player's UserVariables and seat data and drives
 * a turn timer hook. Init binds the scene and resets the state. StartCountdown and StopCountdown
 * switch a flag that makes each update call UpdateTime. Subclasses override the empty hooks to
 * draw the timer and clear state.
 */
using System;
using TaldaRio;
using UnityEngine;
using TaldaRio.Extensions;

public class WidgetPlayerBox : WidgetContainer
{
    public UserVariables UserVars { get; private set; }

    public GameScene gameScene;
    public int PlayerPosition;
    public int TablePosition;
    private bool timerActive;
    public bool PairsGame;
    public int OrderInLayer;

    protected override void OnUpdate()
    {
        base.OnUpdate();
        // UpdateTime runs only while a countdown is active and after the base container update, so
        // only when input handling did not throw.
        if (timerActive)
        {
            UpdateTime();
        }
    }

    /// <summary>
    /// Empty hook that subclasses override to redraw the timer each frame.
    /// </summary>
    protected virtual void UpdateTime()
    {

    }

    protected int GetRemainingTurnTime()
    {
        // Uses the whole seconds of the TimeSpan, so 65000 ms gives 65; -1 when there
        // is no scene.
        return (!gameScene) ? -1 : (int)TimeSpan.FromMilliseconds(gameScene.turnTimeProgressLeft).TotalSeconds;
    }

    protected int GetTotalTurnTime()
    {
        // Same whole-seconds rule for goal minus start, e.g. 30000 ms gives 30; -1 when there is no
        // scene.
        return (!gameScene) ? -1 : (int)TimeSpan.FromMilliseconds(gameScene.turnTimeGoal - gameScene.turnTimeStart).TotalSeconds;
    }

    public virtual void Init(GameScene currentGameScene)
    {
        gameScene = currentGameScene;
        timerActive = false;
        // Starts from a fresh UserVariables built with 0 until UpdateUserVariables supplies real
        // data.
        UserVars = new UserVariables(0);
    }

    public virtual void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1)
    {
        UserVars = userVariables;
        PairsGame = pairs;
        OrderInLayer = order;
    }

    /// <summary>
    /// Only playerId and position are used here. The id is written into the UserVariables instance
    /// last stored, so a caller holding that instance sees the change.
    /// </summary>
    public virtual void UpdatePlayerStatusInfo(int playerId, long talsavikId, byte position, string nickName, short level)
    {
        UserVars.PlayerId = playerId;
        PlayerPosition = position;
    }

    public virtual void SetBoxTablePosition()
    {
        // TablePosition 2 looks for "PlayerBox2Vp". If no such transform exists, the box stays
        // where it is.
        Transform transform = GetTransform("PlayerBox" + TablePosition + "Vp");
        if(transform != null)
        {
            // Copies the world position, not the local one.
            this.transform.position = transform.position;
        }
    }

    // ReSharper disable once RedundantDefaultParameterValue
    public virtual void StartCountdown(bool showLabel = true)
    {
        timerActive = true;
    }

    public virtual void StopCountdown(bool init = false)
    {
        timerActive = false;
    }

    public override string ToString()
    {
        return $"PlayerPosition: {PlayerPosition}, TablePosition: {TablePosition}, TimerActive: {timerActive}, UserVars:\n\t {UserVars}";
    }

    /// <summary>
    /// Empty hook for subclasses to clear per-game state.
    /// </summary>
    public virtual void ClearGameState()
    {
    }
}
