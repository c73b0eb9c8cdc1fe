/*
 * Shows how many friends are online and pops the badge in or out to match. It starts hidden and
 * subscribes to the player's friends-updated event on awake. It recounts once on start and again
 * on each event, then unsubscribes when the node dies.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;


// ReSharper disable once CheckNamespace

public class FriendsOnlineNotification : TaldaRio.Node
{

    tk2dTextMesh friendsCountLabel;

    protected override void OnAwake()
    {
        base.OnAwake();

        // Starts at zero scale, so the badge stays invisible until a count above zero scales it
        // up.
        transform.localScale = Vector3.zero;
        friendsCountLabel = GetChildLabel("FriendsCountLabel");

        // Removing before adding keeps a repeated awake from subscribing the handler twice.
        gameClient.Player.OnFriendsUpdated -= UpdateFriendsCount;
        gameClient.Player.OnFriendsUpdated += UpdateFriendsCount;
    }

    protected override void OnStart()
    {
        base.OnStart();
        UpdateFriendsCount();
    }

    public void UpdateFriendsCount()
    {
        // With no friend list yet, the label and scale are left as they were.
        if (FriendListManager.Instance.FriendList != null)
        {
            int friendsOnline = 0;
            for (int i = 0; i < FriendListManager.Instance.FriendList.Count(); i++)
            {
                // A friend counts as online when their Server is non-null.
                if (FriendListManager.Instance.FriendList[i].Server != null)
                {
                    friendsOnline++;
                }
            }
            friendsCountLabel.text = friendsOnline.ToString();

            // With 3 online, running actions are stopped and the badge bounces to full scale in
            // 0.25 s. With 0, it shrinks back to zero.
            if (friendsOnline > 0)
            {
                StopAllActions();
                RunAction(NodeActionScaleTo.Create(0.25f, 1f, 1f).SetInterpolator(Interpolator.BounceOutInst));
            }
            else if (friendsOnline <= 0)
            {
                RunAction(NodeActionScaleTo.Create(0.25f, 0f, 0f).SetInterpolator(Interpolator.BounceInInst));
            }
        }
    }

    protected override void OnDie()
    {
        base.OnDie();

        gameClient.Player.OnFriendsUpdated -= UpdateFriendsCount;
    }

}
