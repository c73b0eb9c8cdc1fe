/*
 * Shows or hides a tournament notification node based on the server's tournament.next reply, which
 * it requests on start. The node starts scaled to zero. A reply containing a tournament, while the
 * node is hidden and the current scene is the lobby, scales it up over 0.25 seconds. A reply
 * without one, while it is shown, scales it down. The attached Animation plays after either scale
 * finishes.
 */
using TaldaRio;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using UnityEngine;

public class TournamentNotification : Node
{
    private bool isVisible;

    private Animation anim;

    protected override void OnAwake()
    {
        base.OnAwake();
        transform.localScale = Vector2.zero;
        anim = GetComponent<Animation>();
    }

    protected override void OnStart()
    {
        base.OnStart();
        gameClient.RequestTournamentNext();
    }

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerExtension("tournament.next", OnReceivedTournamentNext);
    }

    protected virtual void OnReceivedTournamentNext(ISFSObject obj)
    {
        bool hasTournament = obj.ContainsKey("tournament");

        if (!hasTournament && isVisible)
        {
            transform.localScale = Vector2.one;
            var scaleDownAction = NodeActionScaleTo.Create(0.25f, 0, 0, false);
            scaleDownAction.Interpolator = Interpolator.BounceOutInst;
            scaleDownAction.OnFinish((a) =>
            {
                anim.Play();
            });
            RunAction(scaleDownAction);
            // isVisible flips when the action starts, not when it ends, so a reply arriving
            // mid-animation is judged against the target state.
            isVisible = false;
        }
        else if (hasTournament && !isVisible && GameController.Instance.CurrentScene != null && GameController.Instance.CurrentScene.IsLobby)
        {
            transform.localScale = Vector2.zero;
            var scaleUpAction = NodeActionScaleTo.Create(0.25f, 1, 1, false);
            scaleUpAction.Interpolator = Interpolator.BounceOutInst;
            scaleUpAction.OnFinish((a) =>
            {
                anim.Play();
            });
            RunAction(scaleUpAction);
            isVisible = true;
        }
    }
}
