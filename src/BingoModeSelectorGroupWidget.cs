/*
 * Holds the position enum, two delegate fields for callers to assign, and the Center, Left and
 * Right placeholders, found in OnAwake, that mode selector buttons copy their positions from.
 */
using TaldaRio;
using System;
using UnityEngine;

public class BingoModeSelectorGroupWidget : Node
{
    #region Enum

    public enum ButtonGroupPosition
	{
		/// <summary>
		/// Default for a button without a slot; SetPosition does not move it.
		/// </summary>
		None,
		Center,
		Left,
		Right
	}

    #endregion
    #region Delegates

    public delegate void OnButtonPressedDelegate(bool direction);
    public OnButtonPressedDelegate OnButtonPressed;

    public delegate void ChangeDirectionDelegate(bool direction);
    public ChangeDirectionDelegate OnChangeDirection;
    #endregion

    #region Properties

    public  Transform Center { get; private set; }
    public  Transform Right { get; private set; }
    public  Transform Left { get; private set; }
    #endregion

    #region Methods
    protected override void OnAwake()
	{
		base.OnAwake();

		Center = GetChildTransform("CenterPlaceholder");
		Right = GetChildTransform("RightPlaceholder");
		Left = GetChildTransform("LeftPlaceholder");
	}

    #endregion

}
