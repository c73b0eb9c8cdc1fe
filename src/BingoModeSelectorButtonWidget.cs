/*
 * Button for one bingo game mode in the mode selector. On awake it fetches its mode model from
 * GameClient by the GameMode field, disables itself when that model is missing or not enabled, and
 * finds the BingoModeSelectorGroupWidget on its parent, whose placeholders SetPosition copies. A
 * touch calls OnActivation if it is set.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System;
using UnityEngine;

public  class BingoModeSelectorButtonWidget : Button
{
    #region Public methods

    /// <summary>
    /// Has a private setter, and this class only sets it to false in OnAwake.
    /// </summary>
    public  bool IsMoving{ get; private set; }
    public Action OnActivation;

    [Header("BingoModeSelectorButton")]
    public   BingoModeSelectorGroupWidget.ButtonGroupPosition CurrentPosition = BingoModeSelectorGroupWidget.ButtonGroupPosition.None;

	public BingoGameClient.BingoGameMode GameMode;

	/// <summary>
	/// Model for the GameMode field, looked up once in OnAwake; RefreshMode and GetRemoteResource
	/// read it.
	/// </summary>
	private GameMode gameMode;

	public bool ModeDisabled = false;
	#endregion
	#region Private members

	private BingoModeSelectorGroupWidget selectorGroupWidget;
    private RemoteSprite remoteSprite;
    #endregion

    #region Methods
    protected override void OnAwake()
	{
        base.OnAwake();

        IsMoving = false;
		// Runs before RefreshMode, which reads this model.
		gameMode = GameClient.Instance.GetGameMode(this.GameMode);
		ScaleOnTouch = true;
        RefreshMode();
        // The button must be a direct child of the selector group, because SetPosition reads its
        // placeholders.
        selectorGroupWidget = transform.parent.GetComponent<BingoModeSelectorGroupWidget>();
        remoteSprite = GetComponent<RemoteSprite>();
        ScaleSpriteOnly = false;
        ContainsEvenIfNotVisible = true;
    }

    public void RefreshMode()
	{
		Disabled = gameMode == null || gameMode.Enabled == false;
	}

    public string GetRemoteResource()
    {
        // Empty when no mode model was found.
        return gameMode == null ? string.Empty : gameMode.RemoteResource;
    }
    public void UpdateRemoteSprite()
	{
        remoteSprite.SetSprite(GetRemoteResource());
    }

	protected override void OnStart()
	{
		base.OnStart();

        // The handler is added in OnStart, after OnAwake has set up the button.
        OnTouched += _ =>
        {
            if (OnActivation != null)
                OnActivation();
        };
    }

	public void SetPosition(BingoModeSelectorGroupWidget.ButtonGroupPosition position)
	{
        CurrentPosition = position;

		// None only records the value and leaves the transform where it is.
		switch (CurrentPosition)
		{
			case BingoModeSelectorGroupWidget.ButtonGroupPosition.Left:
				{
                    transform.localPosition = selectorGroupWidget.Left.localPosition;                    
                }
				break;
			case BingoModeSelectorGroupWidget.ButtonGroupPosition.Center:
				{
                    transform.localPosition = selectorGroupWidget.Center.localPosition;
				}
				break;
			case BingoModeSelectorGroupWidget.ButtonGroupPosition.Right:
				{
                    transform.localPosition = selectorGroupWidget.Right.localPosition;
                }
				break;
        }           
    }
    #endregion

}
