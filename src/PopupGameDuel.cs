/*
 * Shows the versus popup before a match: Init fills one player widget per active player box, and
 * subclasses start the animations in OnStart. RunBgAnimation slides backgrounds into place, and
 * RunVsAnimation reveals a VS sprite and bounces it to a target scale, optionally closing the
 * popup. Each VS sequence ends by notifying the current GameScene, if any.
 */
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Variables;
using System.Collections.Generic;
using UnityEngine;

public class PopupGameDuel : Popup
{
	private const float DELAY_INIT = 0.3f;
	private const float ANIM_TIME = 2f;

	protected override void OnAwake()
	{
		base.OnAwake();
		// Closable is off because the popup ends through the Close call that RunVsAnimation
		// queues.
		applyDim = false;
		Closable = false;
	}

	public virtual void Init(List<GameObject> playerBoxes)
	{
		var boxIndex = 1;
		foreach (var playerBox in playerBoxes)
		{
			// Widgets are numbered by active boxes only. With boxes 0 and 2 active, box 0 fills
			// WidgetPlayer1 and box 2 fills WidgetPlayer2.
			if (!playerBox.activeSelf) continue;

			var widgetPlayer = GetChildWidget<GameDuelPlayerWidget>("WidgetPlayer" + boxIndex);
			// A missing widget does not advance the index, so the next active box tries the same
			// widget name.
			if (widgetPlayer == null) continue;

			boxIndex += 1;
			var compBox = playerBox.GetComponent<WidgetPlayerBox>();
			var userData = compBox.UserVars;
			var userName = string.Empty;
			// Rookie rooms show a localized local-player or rival label instead of the nickname.
			var rookie = gameClient.GetRoomVariables("r").GetBool("rookie");
			if (rookie)
			{
				userName = Locales.Instance.Get("Parchis.PlayerBox.{0}".Fmt(userData.IsLocalPlayer ? "localPlayer" : "rival"));
			}
			else
			{
				userName = gameClient.GetNickname(userData.PlayerId);
			}
			widgetPlayer.Init(compBox.UserVars.TalsavikId, userName, compBox.UserVars.Level);
		}
	}

	#region Animation
	protected void RunVsAnimation(tk2dSprite vsImage, float scaleTo, bool close)
	{
		var scale = vsImage.transform.localScale;
		// Only the x scale is kept and restored uniformly, so callers must set the start size
		// before calling.
		var scaleOrigin = scale.x;
		var node = vsImage.GetComponent<Node>();

		// initial status
		vsImage.transform.localScale = new Vector2(0f, 0f);

		// With ANIM_TIME 2, the sprite stays hidden 1.3 s, then scales to scaleTo over 1.2 s. When
		// closing, a further 1.5 s wait follows, so Close runs about 4 s in.
		var actionDelay = NodeActionDelay.Create(ANIM_TIME - 0.7f);
		var actionShow = NodeActionInvoke.Create(() =>
		{
			vsImage.transform.localScale = new Vector2(scaleOrigin, scaleOrigin);
		});
		NodeAction scaleAction = NodeActionScaleTo.Create(ANIM_TIME - 0.8f, scaleTo, false).SetInterpolator(Interpolator.BounceOutInst);

		if (close)
		{
			var actionDelayClose = NodeActionDelay.Create(ANIM_TIME - 0.5f);
			var actionClose = NodeActionInvoke.Create(Close);
			var actionSoundClose = NodeActionPlaySound.Create("game-duel");

			node.RunAction(NodeActionSequence.Create(actionDelay, actionSoundClose, actionShow, scaleAction, actionDelayClose, actionClose)
				.OnFinish((_) =>
				{
					var gameScene = Node.CurrentScene as GameScene;
					if (gameScene)
					{
						gameScene.OnDuelPopupFinished();
					}
				}));
		}
		else
		{
			node.RunAction(NodeActionSequence.Create(actionDelay, actionShow, scaleAction)
				.OnFinish(_ =>
				{
					var gameScene = Node.CurrentScene as GameScene;
					if (gameScene)
					{
						gameScene.OnDuelPopupFinished();
					}
				}));
		}
	}

	protected void RunBgAnimation(tk2dSprite bgImage)
	{
		var node = bgImage.GetComponent<Node>();
		// Waits 0.3 s, then bounces the node to (0,0) over 2 s.
		var actionDelay = NodeActionDelay.Create(DELAY_INIT);
		var moveTo = NodeActionMoveTo.Create(ANIM_TIME, new Vector2(0f, 0f), false).SetInterpolator(Interpolator.BounceOutInst);
		node.RunAction(NodeActionSequence.Create(actionDelay, moveTo));
	}
	#endregion
}
